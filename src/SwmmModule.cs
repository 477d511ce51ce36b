/*
 * Wires the SWMM module into the application across its lifecycle hooks. Initialization and setup
 * register the import service and the execution-side services for result conversion, model runs,
 * hotstart files and the remote executable. They also register the configurator objects, the form
 * and tree builders, and the transient services. Starting hooks existing hydrologic models into
 * time series tracking, routes SwmmModel runs to the SWMM run service and groups SWMM models under
 * one hierarchy label, and Started adds a system hierarchy extender. OnInitialize ends by loading
 * SwmmEnvironment from the application configuration.
 */
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Model.Hydraulic.Execution;
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Runtime;
using FendaVia.Influx.Em2sExtensions.Hierarchies;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Swmm.Hierarchy;
using FendaVia.Influx.Swmm.Execution;
using FendaVia.Influx.Hierarchies;
using System.Diagnostics.CodeAnalysis;
using FendaVia.Influx.Swmm.Entities.Pollution;
using FendaVia.Influx.Entities;
using Lordetro.Em2s.Application.Configurator;
using Lordetro.Em2s.Application.Hierarchy;
using static FendaVia.Influx.Module.Em2sConfiguratorFeatureOptionsExtensions;

namespace FendaVia.Influx.Swmm;

/// <summary>
/// Entry point to initialize Swmm module
/// </summary>
[ModuleDependency(typeof(InfluxCoreModule))]
[ModuleDependency(typeof(HydraulicModule))]
[ExcludeFromCodeCoverage]
public class SwmmModule : InfluxModule
{
    #region properties

    /// <summary>
    /// Created once when the class is initialized and shared by the module's code for tracing.
    /// </summary>
    internal static readonly TraceSource SwmmTraceSource = SwmmTraceSourceProvider.Create();

    #endregion

    #region initialization

    /// <inheritdoc />
    public override void Initialize(EntityApplicationModuleInitializationContext context)
    {
        base.Initialize(context);

        // Registers SwmmImportService under the key "Swmm" through a static call that does not use
        // the context argument.
        EntityApplicationModuleInitializationContextExtension.RegisterImportService<SwmmImportService>("Swmm");
    }

    /// <summary>
    /// Setup application components
    /// </summary>
    public override void Setup(FendaVia.Em2s.Configuration.ConfigurationApplicationModuleSetup setup)
    {
        base.Setup(setup);

        setup.RegisterService<ISwmmImportService, SwmmImportService>();
    }

    public override void Setup(FendaVia.Em2s.Execution.ExecutionApplicationModuleSetup setup)
    {
        base.Setup(setup);

        // These services are registered against the entity store; the ISwmmModelRunService
        // registered here is the one Starting later hands to the hydraulic run factory.
        setup.RegisterEntityStoreService<ISwmmResultConverterService, SwmmResultConverterService>();
        setup.RegisterEntityStoreService<ISwmmModelRunService, SwmmModelRunService>();
        setup.RegisterEntityStoreService<ISwmmHotstartFileService, SwmmHotstartFileService>();

        ModuleRegistrationMediator.RegisterClientModuleName("SwmmModule");

        // Binds ISwmmHydraulicExecutable to RemoteSwmmExecutable, the only executable registration
        // in this module.
        setup.RegisterEntityStoreService<ISwmmHydraulicExecutable, RemoteSwmmExecutable>();
    }

    public override void Starting(IExecutionApplicationModuleStartingContext context)
    {
        base.Starting(context);

        var trackerManager = context.GetService<ITimeSeriesTrackerManager>();
        // Each hydrologic model already in the store registers its tracker dependencies, and
        // models added after start are not covered by this loop.
        foreach (var hydrologicModel in context.EntityStore.GetEntities<SwmmHydrologicModel>())
        {
            hydrologicModel.RegisterTrackerDepencies(trackerManager, context.EntityStore);
        }

        var hydraulicModelRunServiceFactory = context.GetService<IHydraulicModelRunServiceFactory>();
        // Maps SwmmModel to the SWMM run service so the shared hydraulic factory can pick the
        // service by model type.
        hydraulicModelRunServiceFactory.Register(typeof(SwmmModel), context.GetService<ISwmmModelRunService>());

        var hierarchyProvider = context.GetService<IHierarchyGroupProvider>();
        // The interface and the concrete SwmmModel type are both registered under the same Swmm
        // label, so either lookup lands in one group.
        hierarchyProvider.RegisterGroup(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Swmm)), typeof(ISwmmModel));
        hierarchyProvider.RegisterGroup(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Swmm)), typeof(SwmmModel));
    }

    public override void Started(IExecutionApplicationModuleStartedContext context)
    {
        base.Started(context);

        // The extender is built with this context's entity store and attached to the System
        // hierarchy.
        context.GetService<IHierarchyService>().RegisterHierarchyExtender(StandardHierarchies.System, new HierarchyBuilder(context.EntityStore));
    }

    protected override void OnInitialize(RuntimeInitializationContext context)
    {
        base.OnInitialize(context);

        context.Features.Configurator(options =>
        {
            // Assembly scanning picks up entity types from this module's assembly; the objects
            // listed after it are registered one by one.
            options.RegisterObjectEntitiesFromAssembly(GetType().Assembly);

            options.RegisterObject<PollutantSource>();

            options.RegisterObject<DynamicRuleInputTimeSeries>();
            options.RegisterObject<DynamicRuleInputDepth>();
            options.RegisterObject<DynamicRuleInputFlow>();

            options.RegisterObject<SwmmHotStartForcingInput>();

            options.RegisterObject<SwmmInjectionNode>();
            options.RegisterObject<SwmmPollutantInjectionNodeInflow>();

            options.RegisterObject<SwmmDryWeatherFlow>();
            options.RegisterObject<SwmmPollutantDryWeatherFlow>();

            options.RegisterObject<PollutionApiProvider>();
            options.RegisterObject<PollutionDataSource>();

            options.RegisterObject<SwmmForcingInput>();

            options.RegisterConfiguratorFormMetadataBuilder<SwmmConfigurationFormBuilder>();
            // This is the SwmmConfigurationTreeBuilder whose Configure builds the SWMM part of the
            // configurator tree.
            options.RegisterConfiguratorTreeBuilder<SwmmConfigurationTreeBuilder>();
        });

        // The hydraulic and hydrologic model kinds each get their own node grouper in the
        // workspace hierarchy.
        context.RegisterEntityHierarchyNodeGrouper<SwmmHydraulicModel, SwmmHydraulicModelHierarchyNodeGrouper>(DefaultHierarchyDefinitions.WorkspaceHierarchy);
        context.RegisterEntityHierarchyNodeGrouper<SwmmHydrologicModel, SwmmHydrologicModelHierarchyNodeGrouper>(DefaultHierarchyDefinitions.WorkspaceHierarchy);

        context.Services.AddTransient<IInpFileService, InpFileService>();
        context.Services.AddTransient<ISwmmSynchronizationService, SwmmSynchronizationService>();
        context.Services.AddTransient<ISwmmModelService, SwmmModelService>();

        context.Services.AddTransient<ISwmmTimeSeriesService, SwmmTimeSeriesService>();

        // Runs last, after the services are registered, and reads the "Swmm" section into
        // SwmmEnvironment's static properties.
        SwmmEnvironment.InitializeEnvironment(context.Configuration);
    }
    #endregion
}
