// The platform's part of a sewer long profile: imports and runs a SwmmHydraulicModel, then asks it for the sections of a chain of links.
using System.Globalization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Client;
using FendaVia.Influx.Swmm.Entities;

namespace FendaVia.Influx.Swmm.Example;

/// <summary>
/// <c>profile &lt;package.zip&gt; &lt;link&gt;...</c>: imports a hydraulic model from a zipped SWMM package with the inputs
/// of <c>legacy-run</c>, lets the scheduler run it once now, then prints the warnings of the sewer configuration and the
/// sections of the long profile along the given links (in that order) at the current time.
/// </summary>
public static class ProfileCommand
{
    public static int Run(string[] args)
    {
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: profile <package.zip> <link>...");
            return 1;
        }

        var time = DateTime.UtcNow.RoundDate(TimeSpan.FromMinutes(5));
        var (runtime, model, _) = LegacyRunCommand.StartHydraulic(File.ReadAllBytes(args[1]), time);
        model.Execute(runtime.CreateTaskExecutionContext(time));

        var errors = new List<ObjectValidationError>();
        model.ValidateSewerConfiguration(runtime.EntityStore.Entities.ToArray(), errors);
        foreach (var error in errors)
        {
            Console.WriteLine(error);
        }

        var links = model.GetLinks(runtime.EntityStore.Entities);
        SewerSection[] sections;
        try
        {
            sections = model.ConvertToSewerItems(args.Skip(2).Select(name => links.Single(l => l.Name == name)).ToArray(), time, new FormattedDataSampleConverter());
        }
        catch (NotSupportedException e)
        {
            Console.WriteLine("refused: " + e.Message);
            return 2;
        }

        Console.WriteLine($"Profile at {time:yyyy-MM-dd HH:mm}Z:");
        foreach (var section in sections)
        {
            Console.WriteLine(section switch
            {
                SewerConduit c => Invariant($"  {c.Name} conduit, length {c.Length:0.##}: upstream invert {c.UpstreamInvert} roof {c.UpstreamRoof} ground {c.UpstreamGround} level {Level(c.UpstreamLevel)}; downstream invert {c.DownstreamInvert} roof {c.DownstreamRoof} ground {c.DownstreamGround} level {Level(c.DownstreamLevel)}"),
                SewerGate g => Invariant($"  {g.Name} gate at {g.Length:0.##}: height {g.Height}, invert {g.Invert}{(g.InvertedInvert ? " (upstream)" : string.Empty)}, position {(g.Position.HasValue ? g.Position.Value.ToString("0.###", CultureInfo.InvariantCulture) : "none")}"),
                _ => "  " + section.Name,
            });
        }

        return 0;
    }

    private static string Level(ClientInstantValue value) => value.IsEmpty ? "none" : value.FormattedValue;

    private static string Invariant(FormattableString text) => text.ToString(CultureInfo.InvariantCulture);
}
