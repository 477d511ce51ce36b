// The platform's part of the SwmmModel synchronisation: uploads a SWMM package to a model, then saves and validates it.
using System.Globalization;
using FendaVia.Influx.Hosting;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Configuration.Services;
using Microsoft.Extensions.Configuration;

namespace FendaVia.Influx.Swmm.Example;

/// <summary>
/// <c>sync &lt;package.zip&gt;</c>: synchronises a SwmmModel (projection WGS 84 / UTM 31N) from a zipped SWMM package as
/// the platform's asset connector does, prints what it imported, then saves the model with its flow and depth results
/// and the first pollutant's node concentration enabled, and prints the series created and the validation messages.
/// </summary>
public static class SyncCommand
{
    /// <summary>
    /// Exit code 1 for bad arguments, 2 when the package is refused, and 0 otherwise, even when
    /// validation reports errors.
    /// </summary>
    public static int Run(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: sync <package.zip>");
            return 1;
        }

        var configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json")
            .Build();

        var projection = new ProjectionSystem { Name = "WGS 84 / UTM 31N", EpsgCode = 32631 };
        // Only flow and depth results are enabled here; node pollutant concentration is turned on
        // later, just before saving.
        var model = new SwmmModel { Name = "Network", Projection = projection, ExecutableProfileName = "swmm5", IsFlowEnabled = true, IsWaterDepthEnabled = true };
        // Each quantity uses its mnemonic as its name; the lazy sequence is enumerated by the
        // spread in the collection expression passed to Start.
        var quantities = new[] { "FLOW_RATE", "FREE_SURFACE_ELEVATION", "GENERIC_CONCENTRATION" }.Select(m => new Quantity { Name = m, Mnemonic = m });
        var runtime = ModuleRuntime.Start(new SwmmModule(), configuration, [projection, model, .. quantities]);

        AssetProviderSynchronizationResult result;
        try
        {
            // GetAwaiter().GetResult() rethrows the task's exception unwrapped, so a refusal
            // reaches the NotSupportedException handler.
            result = model.SynchronizeAsync(new AssetConnectorContext { AssetConnectorFileContent = File.ReadAllBytes(args[1]) }).GetAwaiter().GetResult();
        }
        catch (NotSupportedException e)
        {
            Console.WriteLine($"Refused: {e.Message}");
            return 2;
        }

        runtime.ApplySynchronizationResult(result);

        // The header ends with (empty) when the synchronisation logged nothing.
        Console.WriteLine("Log:" + (result.LogEntries.Count == 0 ? " (empty)" : string.Empty));
        foreach (var entry in result.LogEntries)
        {
            Console.WriteLine($"  {entry.Severity}: {entry.Message}");
        }

        // A null definition prints as 0 characters and as removed, because comparing null with
        // true gives false.
        Console.WriteLine($"Model definition: {model.InpFileContent?.Length ?? 0} characters, [TIMESERIES] {(model.InpFileContent?.Contains("[TIMESERIES]") == true ? "kept" : "removed")}");
        // Additional file contents are Base64 text; the size shown is the length of the decoded
        // bytes.
        Console.WriteLine("Additional files: " + string.Join(", ", model.AdditionalModelFiles.Select(f => $"{f.FileName} ({Convert.FromBase64String(f.FileContent).Length} bytes)")));

        var structure = model.ModelStructure;
        Console.WriteLine("Nodes:");
        // A null ModelStructure falls back to an empty collection, so only the Nodes, Links and
        // Catchments headers print.
        foreach (var node in structure?.GetAllNodes() ?? [])
        {
            // A node without a location prints -; otherwise it prints latitude, then longitude,
            // with six decimals in invariant culture.
            Console.WriteLine(Format("  {0} {1}: ground {2:0.00} m at {3}", node.Id, node.Type, node.GroundElevation, node.Location == null ? "-" : Format("{0:0.000000}, {1:0.000000}", node.Location.Latitude, node.Location.Longitude)));
        }

        Console.WriteLine("Links:");
        foreach (var link in structure?.GetAllLinks() ?? [])
        {
            Console.WriteLine(Format("  {0} {1}: {2} -> {3}, invert {4:0.00} -> {5:0.00} m, roof {6:0.00} -> {7:0.00} m, length {8} m", link.Id, link.Type, link.UpstreamNodeId, link.DownstreamNodeId, link.UpstreamInvert, link.DownstreamInvert, link.UpstreamRoof, link.DownstreamRoof, link.Length));
        }

        Console.WriteLine("Catchments:");
        foreach (var catchment in structure?.GetAllCatchments() ?? [])
        {
            Console.WriteLine($"  {catchment.Id}: " + string.Join(" ", catchment.Polygon.Select(p => Format("({0:0.000000}, {1:0.000000})", p.Latitude, p.Longitude))));
        }

        Console.WriteLine("Pollutants: " + string.Join(", ", model.Pollutants.Select(p => $"{p.Name}{(p.IsEnabled ? string.Empty : " (disabled)")}")));
        Console.WriteLine("Branches:");
        // Branches are taken from both added and updated entities; each is labelled added when
        // AddedEntities contains it.
        foreach (var branch in result.AddedEntities.Concat(result.UpdatedEntities).OfType<SwmmBranch>())
        {
            Console.WriteLine($"  {branch.Name} ({(result.AddedEntities.Contains(branch) ? "added" : "updated")}): {string.Join(", ", branch.LinksConfiguration)}");
        }

        // Only the first node pollutant setting gets concentration enabled, and only when one
        // exists; this is set before SaveEntities.
        if (model.NodePollutantSettings.Count > 0)
        {
            model.NodePollutantSettings[0].IsPollutantsConcentrationEnabled = true;
        }

        runtime.SaveEntities(model);
        Console.WriteLine("Series created on save:");
        // Series still null after the save are filtered out, so only the series that exist are
        // printed.
        var series = new[] { model.SubcatchmentRainfallRateTimeSeries, model.SubcatchmentRunoffFlowTimeSeries, model.LevelTimeSeries, model.NodeStoredWaterVolumeTimeSeries, model.FlowTimeSeries, model.SpeedTimeSeries, model.VolumeTimeSeries, model.LinkCapacityTimeSeries }
            .Concat(model.SubcatchmentPollutantsTimeSeries).Concat(model.NodePollutantsTimeSeries).Concat(model.LinkPollutantsTimeSeries)
            .Where(s => s != null);
        foreach (var item in series)
        {
            // A series without a quantity shows "no quantity" in place of a mnemonic.
            Console.WriteLine($"  {item.Name} [{item.Quantity?.Mnemonic ?? "no quantity"}]");
        }

        // Validation errors print one per line; when there are none, the header reads valid.
        var errors = runtime.Validate(model).Errors;
        Console.WriteLine("Validation:" + (errors.Count == 0 ? " valid" : string.Empty));
        foreach (var error in errors)
        {
            Console.WriteLine($"  {error}");
        }

        return 0;
    }

    /// <summary>
    /// Invariant culture keeps the decimal separator a dot whatever the machine's culture.
    /// </summary>
    private static string Format(string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);
}
