// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Em2s.Configuration.
using System.Linq.Expressions;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Configuration.Service;
using FendaVia.Influx.TimeSeries;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Configuration;

/// <summary>
/// Lets a module register the components of the configuration application.
/// </summary>
public class ConfigurationApplicationModuleSetup
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationApplicationModuleSetup"/> class.
    /// </summary>
    public ConfigurationApplicationModuleSetup(IServiceCollection services)
    {
        Services = ValidationHelper.IsNotNull(services);
    }

    /// <summary>
    /// Gets the service collection of the configuration application.
    /// </summary>
    public IServiceCollection Services { get; }

    /// <summary>
    /// Registers <typeparamref name="TImplementation"/> as the implementation of <typeparamref name="TService"/>.
    /// </summary>
    public void RegisterService<TService, TImplementation>()
        where TService : class
        where TImplementation : class, TService
    {
        Services.AddTransient<TService, TImplementation>();
    }
}

/// <summary>
/// Marks a member saved with the configuration.
/// </summary>
public class ConfigurationPersistableAttribute : Attribute
{
}

/// <summary>
/// A persisted collection of entities.
/// </summary>
public class EntityCollection<T>
{
    /// <summary>
    /// Gets the entities of the collection.
    /// </summary>
    public IList<T> Collection { get; } = new List<T>();
}

/// <summary>
/// A reference to an entity: its id, and the entity itself once known.
/// </summary>
public class EntityReference<T> : IEntityReference
    where T : class
{
    private Guid? id;
    private T instance;

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityReference{T}"/> class.
    /// </summary>
    public EntityReference()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityReference{T}"/> class; an embedded reference owns the entity it refers to.
    /// </summary>
    public EntityReference(bool isEmbedded)
    {
        IsEmbedded = isEmbedded;
    }

    /// <summary>
    /// Gets a value indicating whether the referenced entity is owned by the referencing one.
    /// </summary>
    public bool IsEmbedded { get; }

    /// <summary>
    /// Gets or sets the id of the referenced entity; setting another id than the instance's drops the instance.
    /// </summary>
    public Guid? Id
    {
        get => instance is IEntityBase entity ? entity.Id : id;
        set
        {
            id = value;
            if (instance is IEntityBase entity && entity.Id != value)
            {
                instance = null;
            }
        }
    }

    /// <summary>
    /// Gets or sets the referenced entity.
    /// </summary>
    public T Instance
    {
        get => instance;
        set
        {
            instance = value;
            id = (value as IEntityBase)?.Id;
        }
    }
}

/// <summary>
/// An object that validates itself against a validation context.
/// </summary>
public interface IContextualValidatableObject
{
    /// <summary>
    /// Records the problems of the object in <paramref name="context"/>.
    /// </summary>
    void Validate(IObjectValidationContext context);
}

/// <summary>
/// Validation context of one object.
/// </summary>
public interface IObjectValidationContext
{
    /// <summary>
    /// Records <paramref name="error"/>.
    /// </summary>
    void AddError(ObjectValidationError error);

    /// <summary>
    /// Records an error with <paramref name="message"/>.
    /// </summary>
    void AddError(string message) => AddError(new ObjectValidationError(ObjectValidationErrorType.Error, message));

    /// <summary>
    /// Records a warning about the property read by <paramref name="property"/>.
    /// </summary>
    void AddPropertyWarning<TProperty>(Expression<Func<TProperty>> property, string message) =>
        AddError(new ObjectValidationError(ObjectValidationErrorType.Warning, StringHelper.FormatCurrentCulture("{0}: {1}", GetMemberName(property), message)));

    /// <summary>
    /// Records an error when <paramref name="collection"/> of <paramref name="entity"/> holds no entity.
    /// </summary>
    void CheckCollectionIsNotEmpty<T>(object entity, EntityCollection<T> collection)
    {
        if (collection == null || collection.Collection.Count == 0)
        {
            AddError(new ObjectValidationError(ObjectValidationErrorType.Error, StringHelper.FormatCurrentCulture("{0}: the collection of {1} must not be empty.", entity, typeof(T).Name)));
        }
    }

    /// <summary>
    /// Records an error when <paramref name="reference"/> of <paramref name="entity"/> refers to no entity.
    /// </summary>
    void CheckEntityReferenceIsNotNull<T>(object entity, EntityReference<T> reference)
        where T : class
    {
        if (reference == null || (!reference.Id.HasValue && reference.Instance == null))
        {
            AddError(new ObjectValidationError(ObjectValidationErrorType.Error, StringHelper.FormatCurrentCulture("{0}: a reference to a {1} is required.", entity, typeof(T).Name)));
        }
    }

    private static string GetMemberName<TProperty>(Expression<Func<TProperty>> property)
    {
        var body = ValidationHelper.IsNotNull(property).Body;
        if (body is UnaryExpression unary)
        {
            body = unary.Operand;
        }

        return body is MemberExpression member ? member.Member.Name : body.ToString();
    }
}

/// <summary>
/// Base of the Influx entities, with the hooks run when the platform validates, saves or deletes them.
/// </summary>
public class InfluxEntity : EntityBase, IInfluxEntity
{
    private readonly Dictionary<string, ScalarTimeSeries> attachedScalarTimeSeries = new Dictionary<string, ScalarTimeSeries>(StringComparer.Ordinal);

    /// <summary>
    /// Gets the series attached to the entity under <paramref name="tag"/>; null when there is none.
    /// </summary>
    public ScalarTimeSeries GetAttachedScalarTimeSeries(string tag)
    {
        ValidationHelper.IsNotNull(tag);
        return attachedScalarTimeSeries.TryGetValue(tag, out var series) ? series : null;
    }

    /// <summary>
    /// Attaches <paramref name="series"/> to the entity under <paramref name="tag"/>, replacing any series attached under it.
    /// </summary>
    internal void AttachScalarTimeSeries(string tag, ScalarTimeSeries series)
    {
        ValidationHelper.IsNotNull(tag);
        attachedScalarTimeSeries[tag] = ValidationHelper.IsNotNull(series);
    }

    /// <summary>
    /// Runs the dependency initialization of the entity.
    /// </summary>
    internal void InitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies) =>
        OnInitializeDependencies(entities, dependencies);

    /// <summary>
    /// Runs the save step of the entity.
    /// </summary>
    internal void SaveInfluxEntity(IInfluxEntitySaveChangesContext context) => OnSaveInfluxEntity(context);

    /// <summary>
    /// Runs the validation of the entity against a configuration version.
    /// </summary>
    internal void ValidateEntity(IConfigurationVersionObjectValidationContext context) => OnValidate(context);

    /// <summary>
    /// Runs the validation of the entity on its own.
    /// </summary>
    internal void ValidateEntity(IObjectValidationContext context) => OnValidate(context);

    /// <summary>
    /// Registers the series the entity's series depend on.
    /// </summary>
    protected virtual void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies)
    {
    }

    /// <summary>
    /// Called when the entity is saved, before it is persisted.
    /// </summary>
    protected virtual void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
    {
    }

    /// <summary>
    /// Validates the entity against the configuration version in <paramref name="context"/>.
    /// </summary>
    protected virtual void OnValidate(IConfigurationVersionObjectValidationContext context)
    {
    }

    /// <summary>
    /// Validates the entity on its own.
    /// </summary>
    protected virtual void OnValidate(IObjectValidationContext context)
    {
    }

    /// <summary>
    /// Called when the entity is deleted from <paramref name="repository"/>.
    /// </summary>
    protected virtual void OnDeleteEntity(IConfigurationRepository repository)
    {
    }
}

/// <summary>
/// One problem found by a validation.
/// </summary>
public class ObjectValidationError
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectValidationError"/> class.
    /// </summary>
    public ObjectValidationError(ObjectValidationErrorType type, string message)
    {
        Type = type;
        Message = message;
    }

    /// <summary>
    /// Gets the kind of problem.
    /// </summary>
    public ObjectValidationErrorType Type { get; }

    /// <summary>
    /// Gets the message.
    /// </summary>
    public string Message { get; }

    /// <inheritdoc />
    public override string ToString() => StringHelper.FormatInvariantCulture("{0}: {1}", Type, Message);
}

/// <summary>
/// Kind of a validation problem.
/// </summary>
public enum ObjectValidationErrorType
{
    /// <summary>Not specified.</summary>
    Unspecified,

    /// <summary>Information only.</summary>
    Information,

    /// <summary>A warning; the object stays usable.</summary>
    Warning,

    /// <summary>An error.</summary>
    Error,

    /// <summary>A configuration error.</summary>
    Configuration,
}

/// <summary>
/// Validation context of an entity, on its own and against a configuration version: records the errors and warnings
/// it is given.
/// </summary>
public class ObjectValidationContext : IObjectValidationContext, IConfigurationVersionObjectValidationContext
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectValidationContext"/> class over the entities of a configuration version.
    /// </summary>
    public ObjectValidationContext(IEnumerable<EntityBase> entities)
    {
        EntityStore = new ConfigurationVersionEntityStore(entities);
    }

    /// <inheritdoc />
    public ConfigurationVersionEntityStore EntityStore { get; }

    /// <summary>
    /// Gets the errors and warnings, in the order they were recorded.
    /// </summary>
    public List<ObjectValidationError> Errors { get; } = new List<ObjectValidationError>();

    /// <inheritdoc />
    public void AddError(ObjectValidationError error) => Errors.Add(ValidationHelper.IsNotNull(error));
}

/// <summary>
/// Marks a numeric member that must be positive.
/// </summary>
public class PositiveValueAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PositiveValueAttribute"/> class.
    /// </summary>
    public PositiveValueAttribute(bool allowZero = false, bool excluded = false)
    {
        AllowZero = allowZero;
        Excluded = excluded;
    }

    /// <summary>
    /// Gets a value indicating whether zero is allowed.
    /// </summary>
    public bool AllowZero { get; }

    /// <summary>
    /// Gets a value indicating whether the check is turned off.
    /// </summary>
    public bool Excluded { get; }
}

/// <summary>
/// A reference to a scalar time series, which can create the series it refers to.
/// </summary>
public class ScalarTimeSeriesReference : EntityReference<ScalarTimeSeries>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ScalarTimeSeriesReference"/> class.
    /// </summary>
    public ScalarTimeSeriesReference()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ScalarTimeSeriesReference"/> class; an embedded reference owns its series.
    /// </summary>
    public ScalarTimeSeriesReference(bool isEmbedded)
        : base(isEmbedded)
    {
    }

    /// <summary>
    /// Creates the series, named <paramref name="name"/>, when <paramref name="create"/> is true and there is none;
    /// drops the series when <paramref name="create"/> is false.
    /// </summary>
    public void CreateOrDeleteEmbeddedTimeSeries(string name, bool create)
    {
        if (!create)
        {
            Instance = null;
        }
        else if (Instance == null)
        {
            Instance = new ScalarTimeSeries { Name = name };
        }
    }

    /// <summary>
    /// Creates the series when there is none, and lets <paramref name="initialize"/> set it up first.
    /// </summary>
    public void CreateTimeSeriesIfNotExists(Action<ScalarTimeSeries> initialize)
    {
        if (Instance == null)
        {
            var series = new ScalarTimeSeries();
            initialize?.Invoke(series);
            Instance = series;
        }
    }
}

/// <summary>
/// Marks a time series reference shown in the hierarchy.
/// </summary>
public class ShowTimeSeriesInHierarchyAttribute : Attribute
{
}

/// <summary>
/// Quantity names of the standard series.
/// </summary>
public static class StandardQuantities
{
    public const string Available = "Available";
    public const string Flow = "Flow";
    public const string Height = "Height";
    public const string NodeDepth = "NodeDepth";
    public const string NodeHead = "NodeHead";
    public const string NodeInflow = "NodeInflow";
    public const string TotalRainfallRate = "TotalRainfallRate";
    public const string Volume = "Volume";
}
