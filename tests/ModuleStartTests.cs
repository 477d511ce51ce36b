/*
 * Checks what starting the SWMM module through the test runtime sets up: run, import and
 * input-file services, the static import table, hierarchy groups and groupers, configurator object
 * types, tracker dependencies and the remote node address. It also checks that startup refuses
 * configurations lacking the Swmm settings, and what the configurator forms, configuration tree
 * and hierarchies then show. Each test hands the entities it builds to TestRuntime.Start, so
 * startup sees them.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Em2sExtensions.Hierarchies;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Hosting;
using FendaVia.Influx.Module;
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Entities.Pollution;
using FendaVia.Influx.Swmm.Execution;
using FendaVia.Influx.Swmm.Hierarchy;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Hierarchy;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FendaVia.Influx.Swmm.Tests;

/// <summary>
/// The platform starts the module (J1) and shows its configurator (J15) and hierarchies (J16).
/// </summary>
public class ModuleStartTests
{
    [Fact]
    public void StartRegistersTheModuleInTheHost()
    {
        // Pollution is enabled so that the production series of its pollutant is expected among
        // the model's tracker dependencies after startup.
        var model = new SwmmHydrologicModel { Name = "Catchments", EnablePollution = true };
        var pollutant = new Entities.Pollutant { Name = "TSS", Parent = model };
        // The series reaches the model only through its pollution data source, whose pollutant has
        // the model as parent.
        var series = new ScalarTimeSeries { Name = "PRODUCTION_TSS", Source = new PollutionDataSource { Pollutant = pollutant } };

        var runtime = TestRuntime.Start(model, pollutant, series);

        Assert.IsType<SwmmModelRunService>(runtime.RunServiceFactory.GetRunService(typeof(SwmmModel)));
        Assert.IsType<SwmmImportService>(runtime.Services.GetService<ISwmmImportService>());
        Assert.IsType<InpFileService>(runtime.Services.GetService<IInpFileService>());
        // The import service type is also kept in a static table under the key "Swmm", from which
        // the import tests create it by type.
        Assert.Equal(typeof(SwmmImportService), EntityApplicationModuleInitializationContextExtension.ImportServices["Swmm"]);
        // Groups are compared in order: the ISwmmModel interface group comes before the concrete
        // SwmmModel group.
        Assert.Equal(new[] { typeof(ISwmmModel), typeof(SwmmModel) }, runtime.HierarchyGroups.Groups.Select(g => g.Value));
        Assert.Equal(new[] { typeof(SwmmHydraulicModelHierarchyNodeGrouper), typeof(SwmmHydrologicModelHierarchyNodeGrouper) }, runtime.RuntimeContext.EntityHierarchyNodeGroupers.Select(g => g.GrouperType));
        Assert.Single(runtime.Hierarchies.GetHierarchyExtenders(StandardHierarchies.System));
        Assert.Contains(typeof(PollutionApiProvider), runtime.RuntimeContext.Features.Get<ConfiguratorFeatureOptions>().ObjectTypes);
        // The model's tracker dependencies hold just the one production series, found through its
        // source's pollutant.
        Assert.Equal(new ITimeSeriesBase[] { series }, runtime.TrackerManager.Dependencies[model.Id]);
        // The address comes from the test runtime's configuration; the next test shows that a null
        // address is refused.
        Assert.Equal("localhost", SwmmEnvironment.RemoteNodeAddress);
    }

    [Fact]
    public void StartWithoutSwmmSettingsIsRefused()
    {
        // A configuration that has no Swmm section at all.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["Other:Key"] = "value" }).Build();

        Assert.Throws<ArgumentNullException>(() => ModuleRuntime.Start(new SwmmModule(), configuration));
        // Even with an executable path set, a null remote node address is refused with the same
        // exception.
        Assert.Throws<ArgumentNullException>(() => ModuleRuntime.Start(new SwmmModule(), TestRuntime.Configuration(("Swmm:Path", "swmm5"), ("Swmm:RemoteNodeAddress", null))));
    }

    [Fact]
    public void ConfiguratorShowsTheSwmmFormsAndFolders()
    {
        // No entities are needed, since the forms and the configuration tree are built from the
        // registered types.
        var runtime = TestRuntime.Start();

        var form = runtime.BuildForms().Declarations.Single(d => d.Type == typeof(SwmmModel));
        var tree = runtime.BuildConfigurationTree();

        Assert.Contains(form.Root.Groups.SelectMany(g => g.Fields), f => f.PropertyName == nameof(SwmmModel.ExecutableProfileName));
        Assert.Contains(typeof(SwmmHydraulicModel), tree.GetModelsNode().Children.SelectMany(n => n.EntityTypes));
        // The SwmmModel type hierarchy must list its run configuration type as a child.
        Assert.Contains(tree.TypeHierarchies[typeof(SwmmModel)].Children, c => c.Key == typeof(SwmmModelRunConfiguration));
    }

    [Fact]
    public void HierarchiesGroupTheModelEntitiesAndShowTheResultBranch()
    {
        var hydraulic = new SwmmHydraulicModel { Name = "Network" };
        var hydrologic = new SwmmHydrologicModel { Name = "Catchments" };
        // Only J1 saves depth results; J2 saves nothing, which separates the workspace view from
        // the result branch below.
        var saved = new Junction { Name = "J1", Parent = hydraulic, SaveDepthResults = true };
        var runtime = TestRuntime.Start(hydraulic, hydrologic, saved,
            new Junction { Name = "J2", Parent = hydraulic },
            new Conduit { Name = "C1", Parent = hydraulic },
            new HydrologyModelOutput { Name = "S1", Parent = hydrologic });

        // The workspace hierarchy groups the hydraulic model's children by family: a Nodes group,
        // then a Conduit group.
        var workspace = runtime.GetHierarchyChildren(DefaultHierarchyDefinitions.WorkspaceHierarchy, hydraulic).ToArray();
        var swmm = Assert.Single(runtime.Hierarchies.BuildHierarchy(StandardHierarchies.System).Find("Models").Children);

        Assert.Equal(new[] { SwmmResources.Nodes, SwmmResources.Conduit }, workspace.Select(n => n.ToString()));
        // Both junctions, saved or not, appear under the workspace Nodes group.
        Assert.Equal(2, workspace[0].Children.Count);
        Assert.Equal(new EntityBase[] { hydraulic, hydrologic }, swmm.Children.Cast<EntityHierarchyNode>().Select(n => n.Entity));
        // In the system hierarchy only the junction that saves results is listed under Nodes, and
        // the Links group stays empty since C1 has no save flag set.
        var nodes = swmm.Children[0].Children.Single(n => n.ToString() == SwmmResources.Nodes);
        Assert.Equal(saved, ((EntityHierarchyNode)Assert.Single(nodes.Children)).Entity);
        Assert.Empty(swmm.Children[0].Children.Single(n => n.ToString() == SwmmResources.Links).Children);
    }
}
