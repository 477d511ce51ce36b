// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): the runtime that hosts a module.
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Core.Common.TypeConverters;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Module;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Configuration.Services.ConfigurationTree;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Influx.Hosting;

/// <summary>
/// Hosts one module as the platform does: builds the services and the configuration, calls the module's lifecycle in
/// order and keeps what the module registers.
/// </summary>
public class ModuleRuntime
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ModuleRuntime"/> class over a configuration and the entities of the store.
    /// </summary>
    public ModuleRuntime(IConfiguration configuration, IEnumerable<IEntityBase> entities = null)
    {
        Configuration = ValidationHelper.IsNotNull(configuration, nameof(configuration));
        EntityStore = new EntityStore(entities);
    }

    /// <summary>
    /// Gets the configuration given to the module.
    /// </summary>
    public IConfiguration Configuration { get; }

    /// <summary>
    /// Gets the entity store.
    /// </summary>
    public EntityStore EntityStore { get; }

    /// <summary>
    /// Gets the service collection the module registers into.
    /// </summary>
    public IServiceCollection ServiceCollection { get; } = new ServiceCollection();

    /// <summary>
    /// Gets the services, once the module is started.
    /// </summary>
    public IServiceProvider Services { get; private set; }

    /// <summary>
    /// Gets the runtime initialization context given to the module (features, groupers).
    /// </summary>
    public RuntimeInitializationContext RuntimeContext { get; private set; }

    /// <summary>
    /// Gets the tracker of the time series the models depend on.
    /// </summary>
    public TimeSeriesTrackerManager TrackerManager { get; } = new TimeSeriesTrackerManager();

    /// <summary>
    /// Gets the run services registered per model type.
    /// </summary>
    public HydraulicModelRunServiceFactory RunServiceFactory { get; } = new HydraulicModelRunServiceFactory();

    /// <summary>
    /// Gets the hierarchy groups registered.
    /// </summary>
    public HierarchyGroupProvider HierarchyGroups { get; } = new HierarchyGroupProvider();

    /// <summary>
    /// Gets the hierarchies and their extenders.
    /// </summary>
    public HierarchyService Hierarchies { get; } = new HierarchyService();

    /// <summary>
    /// Gets the executions of the models run by the tasks.
    /// </summary>
    public ModelExecutionRepository ModelExecutionRepository { get; } = new ModelExecutionRepository();

    /// <summary>
    /// Gets the factory of the compute dispatchers given to the tasks; it keeps the dispatchers and their computes.
    /// </summary>
    public Lordetro.Em2s.Application.TimeSeries.ComputeDispatcherFactory ComputeDispatcherFactory { get; } = new Lordetro.Em2s.Application.TimeSeries.ComputeDispatcherFactory();

    /// <summary>
    /// Creates a runtime over the configuration and the entities, and starts the module in it.
    /// </summary>
    public static ModuleRuntime Start(InfluxModule module, IConfiguration configuration, params IEntityBase[] entities)
    {
        var runtime = new ModuleRuntime(configuration, entities);
        runtime.Load(module);
        return runtime;
    }

    /// <summary>
    /// Calls the module's lifecycle: initialize, both setups, runtime initialization, starting and started; the store's
    /// entities register the inputs of their computed series before the module starts.
    /// </summary>
    public void Load(InfluxModule module)
    {
        ValidationHelper.IsNotNull(module, nameof(module));
        InfluxEnvironment.DataDirectory = Configuration["Influx:DataDirectory"] ?? Path.Combine(Path.GetTempPath(), "Influx");
        FendaVia.Influx.Core.HydraulicExecution.RemoteExecutionBehavior.Configuration = Configuration;

        ServiceCollection.AddLogging();
        ServiceCollection.AddSingleton(Configuration);
        ServiceCollection.AddSingleton<IEntityStore>(EntityStore);
        ServiceCollection.AddTransient<IExecutionEntityStore>(_ => new ExecutionEntityStore(EntityStore.Entities.OfType<EntityBase>()));
        ServiceCollection.AddSingleton<ITimeSeriesTrackerManager>(TrackerManager);
        ServiceCollection.AddSingleton<Lordetro.Em2s.Application.TimeSeries.ITimeSeriesManager>(new Lordetro.Em2s.Application.TimeSeries.TimeSeriesManager());
        ServiceCollection.AddSingleton<IModelExecutionRepository>(ModelExecutionRepository);
        ServiceCollection.AddSingleton<IHydraulicModelRunServiceFactory>(RunServiceFactory);
        ServiceCollection.AddSingleton<IHierarchyGroupProvider>(HierarchyGroups);
        ServiceCollection.AddSingleton<IHierarchyService>(Hierarchies);
        ServiceCollection.AddTransient<Lordetro.Em2s.Configuration.Services.IConfigurationApplication>(_ => new Lordetro.Em2s.Configuration.Services.ConfigurationApplication(
            new FendaVia.Influx.Configuration.Service.ConfigurationRepository(EntityStore.Entities.OfType<EntityBase>())));

        module.Initialize(new EntityApplicationModuleInitializationContext());
        module.Setup(new ConfigurationApplicationModuleSetup(ServiceCollection));
        module.Setup(new ExecutionApplicationModuleSetup(ServiceCollection));
        RuntimeContext = new RuntimeInitializationContext(ServiceCollection, Configuration);
        module.Initialize(RuntimeContext);

        Services = ServiceCollection.BuildServiceProvider();
        foreach (var model in EntityStore.GetEntities<FendaVia.Influx.Entities.Model>())
        {
            model.ServiceProvider = Services;
        }

        InitializeDependencies();

        var context = new ExecutionApplicationModuleContext(EntityStore, Services);
        module.Starting(context);
        module.Started(context);
    }

    /// <summary>
    /// Creates the context the scheduler gives a task run at <paramref name="currentTime"/>: the store's entities, the
    /// services, the executions repository and the compute dispatcher factory of the runtime.
    /// </summary>
    public InfluxTaskExecutionContext CreateTaskExecutionContext(DateTime currentTime)
    {
        return new InfluxTaskExecutionContext
        {
            CurrentTime = currentTime,
            EntityStore = Services.GetRequiredService<IExecutionEntityStore>(),
            ModelExecutionRepository = ModelExecutionRepository,
            ServiceProvider = Services,
            ComputeDispatcherFactory = ComputeDispatcherFactory,
        };
    }

    /// <summary>
    /// Creates the context an offline simulation gives a task over <paramref name="startTime"/> to
    /// <paramref name="endTime"/>: as <see cref="CreateTaskExecutionContext"/>, at the start of the simulation.
    /// </summary>
    public FendaVia.Influx.OfflineSimulation.OfflineSimulationExecutionContext CreateOfflineExecutionContext(DateTime startTime, DateTime endTime, bool singleStepMode)
    {
        return new FendaVia.Influx.OfflineSimulation.OfflineSimulationExecutionContext
        {
            CurrentTime = startTime,
            StartTime = startTime,
            EndTime = endTime,
            SingleStepMode = singleStepMode,
            IsStartupTask = true,
            EntityStore = Services.GetRequiredService<IExecutionEntityStore>(),
            ModelExecutionRepository = ModelExecutionRepository,
            ServiceProvider = Services,
            ComputeDispatcherFactory = ComputeDispatcherFactory,
        };
    }

    /// <summary>
    /// Applies the result of an asset provider synchronization to the store as the platform does: keeps the entities it
    /// added and drops those it deleted; updated entities are already the store's.
    /// </summary>
    public void ApplySynchronizationResult(Lordetro.Em2s.Configuration.Services.AssetProviderSynchronizationResult result)
    {
        ValidationHelper.IsNotNull(result, nameof(result));
        EntityStore.Entities.RemoveAll(e => result.DeletedEntities.Contains(e));
        EntityStore.Entities.AddRange(result.AddedEntities.Where(e => !EntityStore.Entities.Contains(e)));
    }

    /// <summary>
    /// Saves entities as the configurator does: runs the save step of each (connectors' and entities') over a repository
    /// of the store, then keeps in the store what the save steps added to the repository or deleted from it, and
    /// initializes the dependencies of the store's computed series again.
    /// </summary>
    public EntitySaveChangesContext SaveEntities(params InfluxEntity[] entities)
    {
        var repository = new FendaVia.Influx.Configuration.Service.ConfigurationRepository(EntityStore.Entities.OfType<EntityBase>().Union(entities));
        var context = new EntitySaveChangesContext(repository, Services);
        foreach (var entity in entities)
        {
            (entity as Lordetro.Em2s.Application.TimeSeries.InfluxDataConnector)?.SaveConnector(context);
            entity.SaveInfluxEntity(context);
        }

        EntityStore.Entities.RemoveAll(e => e is EntityBase entity && !repository.Entities.Contains(entity));
        EntityStore.Entities.AddRange(repository.Entities.Where(e => !EntityStore.Entities.Contains(e)));
        InitializeDependencies();
        return context;
    }

    /// <summary>
    /// Validates an entity as the configurator does: on its own, then against the configuration version of the store.
    /// </summary>
    public ObjectValidationContext Validate(InfluxEntity entity)
    {
        ValidationHelper.IsNotNull(entity, nameof(entity));
        var context = new ObjectValidationContext(EntityStore.Entities.OfType<EntityBase>().Union(new[] { entity }));
        entity.ValidateEntity((IObjectValidationContext)context);
        entity.ValidateEntity((IConfigurationVersionObjectValidationContext)context);
        return context;
    }

    /// <summary>
    /// Builds the configurator forms with the form builders the module registered.
    /// </summary>
    public FormMetadataService BuildForms()
    {
        var forms = new FormMetadataService();
        foreach (var builderType in Configurator.FormMetadataBuilderTypes)
        {
            ((IFormMetadataBuilder)ActivatorUtilities.CreateInstance(Services, builderType)).Configure(forms);
        }

        return forms;
    }

    /// <summary>
    /// Builds the configurator tree with the tree builders the module registered.
    /// </summary>
    public ConfigurationTreeService BuildConfigurationTree()
    {
        var tree = new ConfigurationTreeService();
        foreach (var builderType in Configurator.TreeBuilderTypes)
        {
            ((IConfigurationTreeServiceBuilder)ActivatorUtilities.CreateInstance(Services, builderType)).Configure(tree);
        }

        return tree;
    }

    /// <summary>
    /// Gets the children of an entity in a hierarchy, grouped by the grouper registered for the entity's type, or
    /// ungrouped when none is.
    /// </summary>
    public IEnumerable<HierarchyNode> GetHierarchyChildren(HierarchyDefinition hierarchy, EntityBase entity)
    {
        var children = EntityStore.Entities.OfType<EntityBase>()
            .Where(e => e.Parent != null && e.Parent.Id == entity.Id)
            .Select(e => (HierarchyNode)new EntityHierarchyNode(e))
            .ToArray();
        var registration = RuntimeContext.EntityHierarchyNodeGroupers
            .LastOrDefault(r => r.Hierarchy == hierarchy && r.EntityType.IsInstanceOfType(entity));

        return registration == null
            ? children
            : ((IHierarchyEntityChildrenGrouper)ActivatorUtilities.CreateInstance(Services, registration.GrouperType)).Group(children);
    }

    /// <summary>
    /// Lets each entity of the store register the inputs of its computed series, as the platform does when it loads
    /// entities.
    /// </summary>
    private void InitializeDependencies()
    {
        var entities = EntityStore.Entities.OfType<EntityBase>().ToArray();
        var dependencies = new TimeSeriesDependencies();
        foreach (var entity in entities.OfType<InfluxEntity>())
        {
            entity.InitializeDependencies(entities, dependencies);
        }
    }

    private ConfiguratorFeatureOptions Configurator => RuntimeContext.Features.Get<ConfiguratorFeatureOptions>() ?? new ConfiguratorFeatureOptions();
}

/// <summary>
/// Tracks the samples of the series each owner depends on: a change is a sample that was added or changed since the
/// owner's last committed change set.
/// </summary>
public class TimeSeriesTrackerManager : ITimeSeriesTrackerManager
{
    private readonly Dictionary<Guid, List<TrackedSeries>> dependencies = new Dictionary<Guid, List<TrackedSeries>>();

    /// <summary>
    /// Gets the series registered per owner.
    /// </summary>
    public IReadOnlyDictionary<Guid, ITimeSeriesBase[]> Dependencies => dependencies.ToDictionary(d => d.Key, d => d.Value.Select(t => (ITimeSeriesBase)t.Series).ToArray());

    /// <inheritdoc />
    public void RegisterDependencies(Guid ownerId, IEnumerable<ITimeSeriesBase> timeSeries, bool includeForecast)
    {
        dependencies[ownerId] = timeSeries.OfType<TimeSeriesBase<double>>().Select(s => new TrackedSeries(s, includeForecast)).ToList();
    }

    /// <inheritdoc />
    public TimeSeriesTrackerChangeSet GetChanges(Guid ownerId)
    {
        if (!dependencies.TryGetValue(ownerId, out var tracked))
        {
            return null;
        }

        var changeSet = new TimeSeriesTrackerChangeSet();
        foreach (var series in tracked)
        {
            var changed = series.Read().Where(s => !series.Known.TryGetValue(s.Time, out var value) || !Equals(value, s.Value)).ToArray();
            if (changed.Length > 0)
            {
                changeSet.Changes.Add(new TimeSeriesTrackerChange { TimeSeriesId = series.Series.Id, StartTime = changed.Min(s => s.Time) });
            }
        }

        return changeSet.Changes.Count == 0 ? null : changeSet;
    }

    /// <inheritdoc />
    public void CommitChangeSet(TimeSeriesTrackerChangeSet changeSet)
    {
        var ids = changeSet.Changes.Select(c => c.TimeSeriesId).ToHashSet();
        foreach (var series in dependencies.Values.SelectMany(d => d).Where(s => ids.Contains(s.Series.Id)))
        {
            series.Snapshot();
        }
    }

    private sealed class TrackedSeries
    {
        public TrackedSeries(TimeSeriesBase<double> series, bool includeForecast)
        {
            Series = series;
            IncludeForecast = includeForecast;
            Snapshot();
        }

        public TimeSeriesBase<double> Series { get; }

        public bool IncludeForecast { get; }

        public Dictionary<DateTime, double> Known { get; private set; }

        public DataSample<double>[] Read()
        {
            return IncludeForecast
                ? Series.GetBestDataSamples(DateTime.MinValue, DateTime.MaxValue)
                : Series.GetDataSamples(DateTime.MinValue, DateTime.MaxValue);
        }

        public void Snapshot()
        {
            Known = Read().GroupBy(s => s.Time).ToDictionary(g => g.Key, g => g.Last().Value);
        }
    }
}
