// The platform's part of the legacy import: synchronizes a SwmmHydraulicModel or SwmmHydrologicModel from SWMM packages.
using FendaVia.Em2s;
using FendaVia.Influx.Hosting;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Swmm.Entities;
using Lordetro.Em2s.Configuration.Services;
using Microsoft.Extensions.Configuration;

namespace FendaVia.Influx.Swmm.Example;

/// <summary>
/// <c>import &lt;hydraulic|hydrologic&gt; &lt;package.zip&gt;...</c>: imports each package in turn into one model of a
/// store, as the platform's asset connector does, and prints the entities added, updated and deleted.
/// </summary>
public static class ImportCommand
{
    /// <summary>
    /// Returns the process exit code: 1 for bad arguments, 2 as soon as a package is refused, 0
    /// once every package is applied. args[0] is the command word Program.Main matched, so "import
    /// hydraulic a.zip b.zip" has four entries and imports a.zip then b.zip.
    /// </summary>
    public static int Run(string[] args)
    {
        // At least one package must follow the model kind, and the kind must be one of the two
        // exact lowercase words.
        if (args.Length < 3 || (args[1] != "hydraulic" && args[1] != "hydrologic"))
        {
            Console.Error.WriteLine("usage: import <hydraulic|hydrologic> <package.zip>...");
            return 1;
        }

        var configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json")
            .Build();

        var projection = new ProjectionSystem { Name = "WGS 84" };
        var hydraulicModel = new SwmmHydraulicModel { Name = "Network", Projection = projection };
        var hydrologicModel = new SwmmHydrologicModel { Name = "Catchments" };
        var runtime = ModuleRuntime.Start(new SwmmModule(), configuration, projection, hydraulicModel, hydrologicModel);

        // Every package goes into the same model instance, in command-line order.
        foreach (var package in args.Skip(2))
        {
            var context = new AssetConnectorContext { AssetConnectorFileContent = File.ReadAllBytes(package) };
            AssetProviderSynchronizationResult result;
            try
            {
                // GetAwaiter().GetResult() blocks and rethrows the task's exception unwrapped,
                // which is what lets the NotSupportedException handler below catch it.
                result = args[1] == "hydraulic"
                    ? hydraulicModel.SynchronizeAsync(context).GetAwaiter().GetResult()
                    : hydrologicModel.SynchronizeAsync(context).GetAwaiter().GetResult();
            }
            catch (NotSupportedException e)
            {
                Console.WriteLine($"{Path.GetFileName(package)}: refused: {e.Message}");
                // Packages after a refused one are never read; results of earlier packages stay
                // applied to the runtime.
                return 2;
            }

            runtime.ApplySynchronizationResult(result);
            Console.WriteLine($"{Path.GetFileName(package)}:");
            Print("added", result.AddedEntities);
            Print("updated", result.UpdatedEntities);
            Print("deleted", result.DeletedEntities);
        }

        ISwmmModel model = args[1] == "hydraulic" ? hydraulicModel : hydrologicModel;
        // A null FileContent prints as 0 bytes.
        Console.WriteLine($"FileContent: {model.FileContent?.Length ?? 0} bytes");
        return 0;
    }

    private static void Print(string title, IReadOnlyList<EntityBase> entities)
    {
        Console.WriteLine($"  {title} ({entities.Count}):");
        // GroupBy keeps the order in which each type first appears, so J1, C1, J2 print as a
        // Junction line with J1, J2 and then a Conduit line with C1.
        foreach (var group in entities.GroupBy(e => e.GetType().Name))
        {
            Console.WriteLine($"    {group.Key}: {string.Join(", ", group.Select(e => e.Name))}");
        }
    }
}
