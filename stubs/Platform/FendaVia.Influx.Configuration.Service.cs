// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.Configuration.Service.
using System.Reflection;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Configuration.Service;

/// <summary>
/// A hydrology model: turns the rainfall on the sub-catchments of a catchment into outputs (one per sub-catchment).
/// </summary>
public class HydrologyModel : FendaVia.Influx.Entities.Model
{
    /// <summary>
    /// Tag of the flow series attached to each output.
    /// </summary>
    public const string OutputFlowTag = "FLOW";

    /// <summary>
    /// Initializes a new instance of the <see cref="HydrologyModel"/> class.
    /// </summary>
    public HydrologyModel()
    {
        CatchmentReference = new EntityReference<CatchmentCollection>();
    }

    /// <summary>
    /// Gets or sets the reference to the catchment whose sub-catchments the model covers.
    /// </summary>
    public EntityReference<CatchmentCollection> CatchmentReference { get; set; }

    /// <summary>
    /// Gets or sets the catchment whose sub-catchments the model covers.
    /// </summary>
    public CatchmentCollection Catchment
    {
        get => CatchmentReference.Instance;
        set => CatchmentReference.Instance = value;
    }

    /// <summary>
    /// Gets or sets the model that gives the rainfall of each sub-catchment (its outputs, matched by sub-catchment tag).
    /// </summary>
    public HydrologyModel RainfallModel { get; set; }

    /// <summary>
    /// Gets or sets the time step of the model series.
    /// </summary>
    public TimeSpan TimeStep { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the model takes the net rainfall (rainfall less losses) as input.
    /// </summary>
    public bool UseNetRain { get; set; }

    /// <summary>
    /// Returns the outputs of this model (its <see cref="HydrologyModelOutput"/> children) among <paramref name="entities"/>.
    /// </summary>
    public HydrologyModelOutput[] GetModelOutputs(IEnumerable<IEntityBase> entities)
    {
        ArgumentNullException.ThrowIfNull(entities);
        return entities.OfType<HydrologyModelOutput>().Where(o => o.Parent != null && o.Parent.Id == Id).ToArray();
    }

    /// <summary>
    /// Returns the inputs of the model: each sub-catchment of <see cref="Catchment"/> that has a rainfall output in
    /// <see cref="RainfallModel"/> (tag equal to the sub-catchment name, ignoring case), with that output's series.
    /// </summary>
    public HydrologyModelInput[] InitializeInputs(IExecutionEntityStore store)
    {
        ArgumentNullException.ThrowIfNull(store);

        var entities = store.Entities.ToArray();
        var catchment = Catchment ?? entities.OfType<CatchmentCollection>().FirstOrDefault(c => c.Id == CatchmentReference.Id);
        if (catchment == null || RainfallModel == null)
        {
            return Array.Empty<HydrologyModelInput>();
        }

        var rainfallOutputs = RainfallModel.GetModelOutputs(entities);
        var inputs = new List<HydrologyModelInput>();
        foreach (var area in catchment.GetSubCatchments(entities))
        {
            var rainfall = rainfallOutputs.FirstOrDefault(o => string.Equals(o.SubCatchmentTag, area.Name, StringComparison.OrdinalIgnoreCase));
            if (rainfall?.FlowTimeSeries != null)
            {
                inputs.Add(new HydrologyModelInput(area, rainfall.FlowTimeSeries));
            }
        }

        return inputs.ToArray();
    }

    /// <summary>
    /// Returns the time series among the descendants of this model.
    /// </summary>
    public IEnumerable<ITimeSeriesBase> GetDescendantTimeSeries(IExecutionEntityStore store)
    {
        ArgumentNullException.ThrowIfNull(store);
        return store.FindDescendant<ITimeSeriesBase>(this);
    }

    /// <summary>
    /// Gives each output without a flow series an attached flow series (tag <see cref="OutputFlowTag"/>) that the model writes.
    /// </summary>
    protected void CompleteHydrologyOutputs(IInfluxEntitySaveChangesContext context, HydrologyModelOutput[] outputs)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(outputs);

        foreach (var output in outputs)
        {
            output.FlowTimeSeries ??= context.GetOrCreateAttachedSeries(output, OutputFlowTag, output.Name).AssignModelSourceIfNotConfigured();
        }
    }
}

/// <summary>
/// One input of a hydrology model: a sub-catchment and its rainfall series.
/// </summary>
public class HydrologyModelInput
{
    /// <summary>
    /// Initializes a new instance of the <see cref="HydrologyModelInput"/> class.
    /// </summary>
    public HydrologyModelInput(FendaVia.Influx.Entities.Catchment area, ScalarTimeSeries timeSeries)
    {
        Area = area;
        TimeSeries = timeSeries;
    }

    /// <summary>
    /// Gets the sub-catchment.
    /// </summary>
    public FendaVia.Influx.Entities.Catchment Area { get; }

    /// <summary>
    /// Gets the rainfall series of the sub-catchment.
    /// </summary>
    public ScalarTimeSeries TimeSeries { get; }
}

/// <summary>
/// The entities of one configuration version.
/// </summary>
public interface IConfigurationRepository
{
    /// <summary>
    /// Returns the entities that meet <paramref name="criteria"/>.
    /// </summary>
    IEnumerable<EntityBase> Get(ObjectCriteria criteria);

    /// <summary>
    /// Returns the entity with the given id; null when there is none.
    /// </summary>
    IEntityBase Get(Guid id);

    /// <summary>
    /// Returns the entity of type <typeparamref name="T"/> with the given id; null when there is none.
    /// </summary>
    T Get<T>(Guid id) where T : class;

    /// <summary>
    /// Returns the entity of type <typeparamref name="T"/> with the given id; null when there is none.
    /// </summary>
    T GetEntity<T>(Guid id, IModelMetadata metadata) where T : class;

    /// <summary>
    /// Returns the children of type <typeparamref name="T"/> of the entity <paramref name="parentId"/>; empty when it is null.
    /// </summary>
    T[] GetChildren<T>(Guid? parentId, IModelMetadata metadata);

    /// <summary>
    /// Adds an entity.
    /// </summary>
    void Add(EntityBase entity);

    /// <summary>
    /// Deletes an entity.
    /// </summary>
    void Delete(EntityBase entity);
}

/// <summary>
/// In-memory <see cref="IConfigurationRepository"/> over a list of entities.
/// </summary>
public class ConfigurationRepository : IConfigurationRepository
{
    private readonly List<EntityBase> entities;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationRepository"/> class.
    /// </summary>
    public ConfigurationRepository(IEnumerable<EntityBase> entities = null)
    {
        this.entities = entities?.ToList() ?? new List<EntityBase>();
    }

    /// <summary>
    /// Gets the entities of the repository.
    /// </summary>
    public IReadOnlyList<EntityBase> Entities => entities;

    /// <inheritdoc />
    public IEnumerable<EntityBase> Get(ObjectCriteria criteria)
    {
        ArgumentNullException.ThrowIfNull(criteria);
        var candidates = criteria.FlattenEmbedded ? entities.Concat(entities.SelectMany(GetEmbeddedEntities)).Distinct() : entities;
        return candidates.Where(criteria.IsMatch).ToArray();
    }

    /// <inheritdoc />
    public IEntityBase Get(Guid id) => entities.FirstOrDefault(e => e.Id == id);

    /// <inheritdoc />
    public T Get<T>(Guid id) where T : class => entities.OfType<T>().FirstOrDefault(e => ((IEntityBase)e).Id == id);

    /// <inheritdoc />
    public T GetEntity<T>(Guid id, IModelMetadata metadata) where T : class => Get<T>(id);

    /// <inheritdoc />
    public T[] GetChildren<T>(Guid? parentId, IModelMetadata metadata)
    {
        if (parentId == null)
        {
            return Array.Empty<T>();
        }

        return entities.Where(e => e.Parent != null && e.Parent.Id == parentId.Value).OfType<T>().ToArray();
    }

    /// <inheritdoc />
    public void Add(EntityBase entity)
    {
        ArgumentNullException.ThrowIfNull(entity);
        if (!entities.Contains(entity))
        {
            entities.Add(entity);
        }
    }

    /// <inheritdoc />
    public void Delete(EntityBase entity)
    {
        ArgumentNullException.ThrowIfNull(entity);
        entities.Remove(entity);
    }

    /// <summary>
    /// Returns the entities <paramref name="entity"/> owns, at any depth: those of its embedded references and of its
    /// entity collections.
    /// </summary>
    private static IEnumerable<EntityBase> GetEmbeddedEntities(EntityBase entity)
    {
        var embedded = new List<EntityBase>();
        for (var type = entity.GetType(); type != null; type = type.BaseType)
        {
            foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var ownerType = property.PropertyType;
                while (ownerType != null && !(ownerType.IsGenericType && (ownerType.GetGenericTypeDefinition() == typeof(EntityReference<>) || ownerType.GetGenericTypeDefinition() == typeof(EntityCollection<>))))
                {
                    ownerType = ownerType.BaseType;
                }

                if (ownerType == null || property.GetIndexParameters().Length > 0 || property.GetValue(entity) is not { } value)
                {
                    continue;
                }

                if (ownerType.GetGenericTypeDefinition() == typeof(EntityCollection<>))
                {
                    embedded.AddRange(((System.Collections.IEnumerable)ownerType.GetProperty(nameof(EntityCollection<EntityBase>.Collection)).GetValue(value)).OfType<EntityBase>());
                }
                else if ((bool)ownerType.GetProperty(nameof(EntityReference<EntityBase>.IsEmbedded)).GetValue(value)
                    && ownerType.GetProperty(nameof(EntityReference<EntityBase>.Instance)).GetValue(value) is EntityBase instance)
                {
                    embedded.Add(instance);
                }
            }
        }

        return embedded.Concat(embedded.SelectMany(GetEmbeddedEntities));
    }
}
