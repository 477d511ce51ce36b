// The platform's part: loads SwmmModule into the platform stand-in and calls the module's jobs.
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Em2sExtensions.Hierarchies;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Hosting;
using FendaVia.Influx.Swmm;
using FendaVia.Influx.Swmm.Entities;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Hierarchy;
using Microsoft.Extensions.Configuration;

namespace FendaVia.Influx.Swmm.Example;

/// <summary>
/// Command line of the example: <c>start</c>.
/// </summary>
public static class Program
{
    /// <summary>
    /// Each command gets the full args array, with its own name at index 0. The configuration read
    /// here is used only by start; the other commands build their own.
    /// </summary>
    public static int Main(string[] args)
    {
        var configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json")
            .Build();

        // With no arguments FirstOrDefault yields null, which falls to the default branch and exit
        // code 1.
        switch (args.FirstOrDefault())
        {
            case "start":
                Start(configuration);
                return 0;
            case "import": return ImportCommand.Run(args);
            case "pollution": return PollutionCommand.Run(args);
            case "sync": return SyncCommand.Run(args);
            case "run": return RunCommand.Run(args);
            case "legacy-run": return LegacyRunCommand.Run(args);
            case "profile": return ProfileCommand.Run(args);
            default:
                Console.Error.WriteLine("usage: start");
                return 1;
        }
    }

    /// <summary>
    /// Builds a small in-memory network and catchment model and starts the module on them. It then
    /// prints what the module registered (services, import and run services, hierarchy groups,
    /// forms, configuration tree, hierarchies) and the pump group's availability.
    /// </summary>
    private static void Start(IConfiguration configuration)
    {
        var hydraulicModel = new SwmmHydraulicModel { Name = "Network" };
        var hydrologicModel = new SwmmHydrologicModel { Name = "Catchments" };
        // Start of the availability series; the minute offsets given to Availability count from
        // here.
        var start = new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Utc);
        // P1 has samples of 1 at 10:00 and 10:05 and 0 at 10:10; P2 has samples of 1 at 10:00 and
        // 10:10.
        var pump1 = new Pump { Name = "P1", Parent = hydraulicModel, AvailabilityTimeSeries = Availability(start, (0, 1), (5, 1), (10, 0)) };
        var pump2 = new Pump { Name = "P2", Parent = hydraulicModel, AvailabilityTimeSeries = Availability(start, (0, 1), (10, 1)) };
        var group = new PumpGroup { Name = "G1", Parent = hydraulicModel };
        // Both pumps are added to the group's dependencies before the runtime is started with it.
        group.PumpsDependency.Add(pump1);
        group.PumpsDependency.Add(pump2);
        var runtime = ModuleRuntime.Start(new SwmmModule(), configuration,
            hydraulicModel,
            hydrologicModel,
            new Junction { Name = "J1", Parent = hydraulicModel, SaveDepthResults = true },
            new Junction { Name = "J2", Parent = hydraulicModel },
            new Conduit { Name = "C1", Parent = hydraulicModel, SaveFlowResults = true },
            pump1,
            pump2,
            group,
            new HydrologyModelOutput { Name = "S1", Parent = hydrologicModel });

        Console.WriteLine("Services:");
        // Only registrations whose service type namespace starts with FendaVia.Influx.Swmm are
        // listed; comparing with true treats a null namespace as no match.
        foreach (var service in runtime.ServiceCollection.Where(s => s.ServiceType.Namespace?.StartsWith("FendaVia.Influx.Swmm", StringComparison.Ordinal) == true))
        {
            // ImplementationType is null for registrations made by factory or instance, and that
            // prints as an empty name.
            Console.WriteLine($"  {service.ServiceType.Name} -> {service.ImplementationType?.Name} ({service.Lifetime})");
        }

        Console.WriteLine("Import services: " + string.Join(", ", EntityApplicationModuleInitializationContextExtension.ImportServices.Select(s => $"{s.Key} -> {s.Value.Name}")));
        // The null-conditional leaves nothing after the colon when no run service is found for
        // SwmmModel.
        Console.WriteLine("Run service of SwmmModel: " + runtime.RunServiceFactory.GetRunService(typeof(SwmmModel))?.GetType().Name);
        Console.WriteLine("Hierarchy groups: " + string.Join(", ", runtime.HierarchyGroups.Groups.Select(g => $"{g.Key} -> {g.Value.Name}")));
        Console.WriteLine("Workspace groupers: " + string.Join(", ", runtime.RuntimeContext.EntityHierarchyNodeGroupers.Select(g => $"{g.EntityType.Name} -> {g.GrouperType.Name}")));

        Console.WriteLine("Forms:");
        foreach (var form in runtime.BuildForms().Declarations)
        {
            Console.WriteLine($"  {form.Type.Name}");
            PrintGroup(form.Root, "    ");
        }

        Console.WriteLine("Configuration tree:");
        var tree = runtime.BuildConfigurationTree();
        foreach (var node in tree.GetModelsNode().Children)
        {
            Console.WriteLine($"  {node.DisplayName}: {string.Join(", ", node.EntityTypes.Select(t => t.Name))}");
        }

        foreach (var hierarchy in tree.TypeHierarchies.Values)
        {
            // A child with a null value prints as its type name alone; otherwise it prints as the
            // value followed by the type name in parentheses.
            Console.WriteLine($"  {hierarchy.EntityType.Name}: {string.Join(", ", hierarchy.Children.Select(c => c.Value == null ? c.Key.Name : $"{c.Value} ({c.Key.Name})"))}");
        }

        Console.WriteLine("Workspace:");
        foreach (var model in new EntityBase[] { hydraulicModel, hydrologicModel })
        {
            Console.WriteLine($"  {model.Name}");
            foreach (var node in runtime.GetHierarchyChildren(DefaultHierarchyDefinitions.WorkspaceHierarchy, model))
            {
                PrintNode(node, "    ");
            }
        }

        Console.WriteLine("System hierarchy:");
        PrintNode(runtime.Hierarchies.BuildHierarchy(StandardHierarchies.System), "  ");

        // Reads the group's best samples over the hour from 10:00; samples flagged Estimated get
        // the suffix (estimated).
        var availability = group.AvailabilityTimeSeries.GetBestDataSamples(start, start.AddHours(1));
        Console.WriteLine($"Pump group {group.Name} availability: " + string.Join(" ", availability.Select(s =>
            $"{s.Time:HH:mm}={s.Value}{(s.Quality.HasFlag(DataSampleQuality.Estimated) ? "(estimated)" : string.Empty)}")));
    }

    /// <summary>
    /// Builds a raw series from minute offsets and values; for example, (10, 0) becomes a sample of
    /// 0 at start plus 10 minutes. The save is awaited synchronously, so the series is filled
    /// before it is returned to a pump initializer.
    /// </summary>
    private static ScalarTimeSeries Availability(DateTime start, params (int Minutes, double Value)[] samples)
    {
        var series = new ScalarTimeSeries { Name = "Availability" };
        series.SaveDataSamplesAsync(samples.Select(s => DataSampleHelper.CreateRaw(start.AddMinutes(s.Minutes), s.Value)).ToArray()).GetAwaiter().GetResult();
        return series;
    }

    /// <summary>
    /// Prints a form group depth first: its fields, with hidden ones marked, then each subgroup's
    /// name in brackets, followed by that subgroup's content indented two more spaces.
    /// </summary>
    private static void PrintGroup(FendaVia.Influx.Entities.Models.FormGroupMetadata group, string indent)
    {
        foreach (var field in group.Fields)
        {
            Console.WriteLine($"{indent}{field.PropertyName}{(field.IsVisible ? string.Empty : " (hidden)")}");
        }

        foreach (var child in group.Groups)
        {
            Console.WriteLine($"{indent}[{child.Name}]");
            PrintGroup(child, indent + "  ");
        }
    }

    private static void PrintNode(HierarchyNode node, string indent)
    {
        // Entity nodes print their entity's name and any other node prints its ToString text;
        // children follow two spaces deeper.
        Console.WriteLine(indent + (node is EntityHierarchyNode entityNode ? entityNode.Entity.Name : node.ToString()));
        foreach (var child in node.Children)
        {
            PrintNode(child, indent + "  ");
        }
    }
}
