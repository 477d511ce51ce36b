// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Em2s.
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities.Models;
using Lordetro.Em2s.Hierarchy;

namespace FendaVia.Em2s;

/// <summary>
/// Base of the entities that acquire data from an outside system.
/// </summary>
public class DataConnector : InfluxEntity
{
}

/// <summary>
/// The entities of one configuration version.
/// </summary>
public class ConfigurationVersionEntityStore : IEnumerable<EntityBase>
{
    private readonly List<EntityBase> entities;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationVersionEntityStore"/> class.
    /// </summary>
    public ConfigurationVersionEntityStore(IEnumerable<EntityBase> entities)
    {
        this.entities = ValidationHelper.IsNotNull(entities).ToList();
    }

    /// <summary>
    /// Gets every entity of type <typeparamref name="T"/>.
    /// </summary>
    public IEnumerable<T> GetAll<T>() => entities.OfType<T>();

    /// <inheritdoc />
    public IEnumerator<EntityBase> GetEnumerator() => entities.GetEnumerator();

    /// <inheritdoc />
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>
/// Date helpers working at the precision of a second.
/// </summary>
public static class DateTimeHelper
{
    /// <summary>
    /// Gets the current UTC time, without its fraction of a second.
    /// </summary>
    public static DateTime UtcNowInSeconds => DateTimeExtensions.TruncateMillisecond(DateTime.UtcNow);

    /// <summary>
    /// Gets the largest UTC time that is a whole second.
    /// </summary>
    public static DateTime UtcMaxValueInSeconds => DateTimeExtensions.TruncateMillisecond(DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc));

    /// <summary>
    /// Rounds <paramref name="dateTime"/> to the nearest second.
    /// </summary>
    public static DateTime RoundToSeconds(DateTime dateTime) => DateTimeExtensions.RoundToSeconds(dateTime);
}

/// <summary>
/// Base of every entity: identifier, name, description and parent.
/// </summary>
public class EntityBase : IEntityBase
{
    private Guid? parentId;

    /// <summary>
    /// Gets or sets the identifier of the entity.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Gets or sets the name of the entity.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the description of the entity.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the parent entity.
    /// </summary>
    public InfluxEntity Parent { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the parent; setting an id other than the parent's detaches the parent instance.
    /// </summary>
    Guid? IEntityBase.ParentId
    {
        get => Parent?.Id ?? parentId;
        set
        {
            parentId = value;
            if (Parent != null && Parent.Id != value)
            {
                Parent = null;
            }
        }
    }

    /// <inheritdoc />
    public override string ToString() => Name ?? base.ToString();
}

/// <summary>
/// A hierarchy node that shows one entity.
/// </summary>
public class EntityHierarchyNode : HierarchyNode
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EntityHierarchyNode"/> class, named after <paramref name="entity"/>.
    /// </summary>
    public EntityHierarchyNode(EntityBase entity)
        : base(LocalizableString.FromString(ValidationHelper.IsNotNull(entity).Name))
    {
        Entity = entity;
    }

    /// <summary>
    /// Gets the entity the node shows.
    /// </summary>
    public EntityBase Entity { get; }
}

/// <summary>
/// Filter applied to forecast results: one input per period after the time of forecast.
/// </summary>
public class ForecastFilter : InfluxEntity
{
    /// <summary>
    /// Gets or sets a value indicating whether the filter is applied.
    /// </summary>
    public bool Enable { get; set; }

    /// <summary>
    /// Gets the filter inputs.
    /// </summary>
    public Collection<ForecastFilterInput> Inputs { get; } = new Collection<ForecastFilterInput>();
}

/// <summary>
/// A node of a hierarchy, with a display name and child nodes.
/// </summary>
public class HierarchyNode
{
    private readonly List<HierarchyNode> children = new List<HierarchyNode>();

    /// <summary>
    /// Initializes a new instance of the <see cref="HierarchyNode"/> class.
    /// </summary>
    public HierarchyNode(LocalizableString name)
    {
        Name = name;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="HierarchyNode"/> class holding <paramref name="children"/>.
    /// </summary>
    public HierarchyNode(LocalizableString name, IEnumerable<HierarchyNode> children)
        : this(name)
    {
        foreach (var child in ValidationHelper.IsNotNull(children))
        {
            AddChild(child);
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="HierarchyNode"/> class holding one entity node per entity.
    /// </summary>
    public HierarchyNode(LocalizableString name, IEnumerable<EntityBase> entities)
        : this(name)
    {
        foreach (var entity in ValidationHelper.IsNotNull(entities))
        {
            AddChild(new EntityHierarchyNode(entity));
        }
    }

    /// <summary>
    /// Gets the display name of the node.
    /// </summary>
    public LocalizableString Name { get; }

    /// <summary>
    /// Gets the child nodes, in the order they were added.
    /// </summary>
    public IReadOnlyList<HierarchyNode> Children => children;

    /// <summary>
    /// Gets a value indicating whether the node has at least one child.
    /// </summary>
    public bool HasChildren => children.Count > 0;

    /// <summary>
    /// Adds <paramref name="child"/> under this node.
    /// </summary>
    public void AddChild(HierarchyNode child)
    {
        children.Add(ValidationHelper.IsNotNull(child));
    }

    /// <inheritdoc />
    public override string ToString() => Name?.ToString() ?? base.ToString();
}

/// <summary>
/// Validation context of an entity checked against a whole configuration version.
/// </summary>
public interface IConfigurationVersionObjectValidationContext
{
    /// <summary>
    /// Gets the entities of the configuration version.
    /// </summary>
    ConfigurationVersionEntityStore EntityStore { get; }

    /// <summary>
    /// Records <paramref name="error"/>.
    /// </summary>
    void AddError(ObjectValidationError error);

    /// <summary>
    /// Records an error whose message is <paramref name="message"/> formatted with <paramref name="args"/>.
    /// </summary>
    void AddError(string message, params object[] args) =>
        AddError(new ObjectValidationError(ObjectValidationErrorType.Error, args == null || args.Length == 0 ? message : StringHelper.FormatCurrentCulture(message, args)));

    /// <summary>
    /// Records an error for an exception raised while <paramref name="entity"/> was validated.
    /// </summary>
    void AddValidationExceptionError(object entity, Exception exception) =>
        AddError(new ObjectValidationError(ObjectValidationErrorType.Error, StringHelper.FormatCurrentCulture("{0}: {1}", entity, ValidationHelper.IsNotNull(exception).Message)));
}

/// <summary>
/// An Influx entity: identifier, name and parent.
/// </summary>
public interface IInfluxEntity : IEntityBase
{
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    new Guid Id { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// Gets or sets the parent entity.
    /// </summary>
    InfluxEntity Parent { get; set; }
}

/// <summary>
/// Marks a type the entity code generator skips.
/// </summary>
public class IgnoreEntityGeneratorAttribute : Attribute
{
}

/// <summary>
/// When a scheduled entity runs: every <see cref="Period"/>.
/// </summary>
public class InfluxSchedulerConfiguration : InfluxEntity
{
    /// <summary>
    /// Gets or sets the period between two runs.
    /// </summary>
    public PeriodSpan Period { get; set; }
}

/// <summary>
/// Display name of a type or member, read from a resource.
/// </summary>
public class LocalizableDisplayNameAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LocalizableDisplayNameAttribute"/> class.
    /// </summary>
    public LocalizableDisplayNameAttribute(Type resourceType, string resourceName)
    {
        ResourceType = resourceType;
        ResourceName = resourceName;
    }

    /// <summary>
    /// Gets the type holding the resource.
    /// </summary>
    public Type ResourceType { get; }

    /// <summary>
    /// Gets the resource key.
    /// </summary>
    public string ResourceName { get; }
}

/// <summary>
/// Display name of an enumeration member, read from a resource.
/// </summary>
public class LocalizableEnumMemberDisplayNameAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LocalizableEnumMemberDisplayNameAttribute"/> class.
    /// </summary>
    public LocalizableEnumMemberDisplayNameAttribute(Type resourceType, string resourceName)
    {
        ResourceType = resourceType;
        ResourceName = resourceName;
    }

    /// <summary>
    /// Gets the type holding the resource.
    /// </summary>
    public Type ResourceType { get; }

    /// <summary>
    /// Gets the resource key.
    /// </summary>
    public string ResourceName { get; }
}

/// <summary>
/// A text resolved when it is shown, so that it follows the current culture.
/// </summary>
public class LocalizableString
{
    private readonly Func<string> resolve;

    private LocalizableString(Func<string> resolve)
    {
        this.resolve = resolve;
    }

    /// <summary>
    /// Creates a text read from the resource <paramref name="resourceName"/> of <paramref name="resourceType"/>: through
    /// its static ResourceManager property when it has one, else through its static string property of that name.
    /// </summary>
    public static LocalizableString FromResource(Type resourceType, string resourceName)
    {
        ValidationHelper.IsNotNull(resourceType);
        ValidationHelper.IsNotNullOrWhiteSpace(resourceName);
        return new LocalizableString(() => ReadResource(resourceType, resourceName));
    }

    /// <summary>
    /// Creates a text read from a resource property, e.g. <c>() =&gt; Resources.Name</c>.
    /// </summary>
    public static LocalizableString FromResource(Expression<Func<string>> resource)
    {
        var read = ValidationHelper.IsNotNull(resource).Compile();
        return new LocalizableString(read);
    }

    /// <summary>
    /// Creates a text that is <paramref name="value"/> whatever the culture.
    /// </summary>
    public static LocalizableString FromString(string value) => new LocalizableString(() => value);

    /// <summary>
    /// Creates a text that is <paramref name="format"/> formatted with <paramref name="args"/> in the current culture
    /// (without arguments the text is <paramref name="format"/> itself).
    /// </summary>
    public static LocalizableString FromFormatCurrentCulture(string format, params object[] args) =>
        new LocalizableString(() => args == null || args.Length == 0 ? format : StringHelper.FormatCurrentCulture(format, args));

    /// <summary>
    /// Returns the text.
    /// </summary>
    public static implicit operator string(LocalizableString value) => value?.ToString();

    /// <inheritdoc />
    public override string ToString() => resolve() ?? string.Empty;

    private static string ReadResource(Type resourceType, string resourceName)
    {
        const BindingFlags StaticMember = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        if (resourceType.GetProperty("ResourceManager", StaticMember)?.GetValue(null) is ResourceManager resourceManager)
        {
            var text = resourceManager.GetString(resourceName, CultureInfo.CurrentUICulture);
            if (text != null)
            {
                return text;
            }
        }

        var property = resourceType.GetProperty(resourceName, StaticMember);
        if (property != null && property.PropertyType == typeof(string))
        {
            return (string)property.GetValue(null);
        }

        return resourceName;
    }
}

/// <summary>
/// Thrown when a looked-up item does not exist.
/// </summary>
public class NotFoundException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="NotFoundException"/> class.
    /// </summary>
    public NotFoundException(string message)
        : base(message)
    {
    }
}

/// <summary>
/// File-system path helpers.
/// </summary>
public static class PathHelper
{
    private static readonly char[] InvalidFileNameCharacters = Path.GetInvalidFileNameChars().Concat("<>:\"/\\|?*").Concat(Enumerable.Range(0, 32).Select(code => (char)code)).Distinct().ToArray();

    /// <summary>
    /// Returns <paramref name="value"/> with every character not allowed in a file name (on this system or on Windows)
    /// replaced by an underscore.
    /// </summary>
    public static string GetValidStringForFileName(string value)
    {
        ValidationHelper.IsNotNull(value);
        return new string(value.Select(c => InvalidFileNameCharacters.Contains(c) ? '_' : c).ToArray());
    }

    /// <summary>
    /// Creates each directory of <paramref name="paths"/> (and its parents) that does not exist yet.
    /// </summary>
    public static void CreateDirectoriesIfNotExists(params string[] paths)
    {
        foreach (var path in ValidationHelper.IsNotNull(paths))
        {
            ValidationHelper.IsNotNullOrWhiteSpace(path);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
    }
}

/// <summary>
/// Composite formatting in a chosen culture.
/// </summary>
public static class StringHelper
{
    /// <summary>
    /// Formats <paramref name="format"/> with <paramref name="args"/> in the invariant culture.
    /// </summary>
    public static string FormatInvariantCulture(string format, params object[] args) =>
        string.Format(CultureInfo.InvariantCulture, format, args);

    /// <summary>
    /// Formats <paramref name="format"/> with <paramref name="args"/> in the current culture.
    /// </summary>
    public static string FormatCurrentCulture(string format, params object[] args) =>
        string.Format(CultureInfo.CurrentCulture, format, args);

    /// <summary>
    /// Formats <paramref name="format"/> with <paramref name="args"/> in the current UI culture.
    /// </summary>
    public static string FormatCurrentUICulture(string format, params object[] args) =>
        string.Format(CultureInfo.CurrentUICulture, format, args);
}

/// <summary>
/// Argument checks that throw when the check fails.
/// </summary>
public static class ValidationHelper
{
    /// <summary>
    /// Throws <see cref="ArgumentNullException"/> when <paramref name="value"/> is null; returns it otherwise.
    /// </summary>
    public static T IsNotNull<T>(T value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
    {
        if (value is null)
        {
            throw new ArgumentNullException(parameterName, StringHelper.FormatInvariantCulture("{0} must not be null.", parameterName ?? "The value"));
        }

        return value;
    }

    /// <summary>
    /// Throws when <paramref name="value"/> is null, empty or only white space.
    /// </summary>
    public static void IsNotNullOrWhiteSpace(string value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
    {
        IsNotNull(value, parameterName);
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException(StringHelper.FormatInvariantCulture("{0} must not be empty or white space.", parameterName ?? "The value"), parameterName);
        }
    }

    /// <summary>
    /// Throws <see cref="ArgumentException"/> when <paramref name="value"/> is zero.
    /// </summary>
    public static void IsNotZero(int value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
    {
        if (value == 0)
        {
            throw new ArgumentException(StringHelper.FormatInvariantCulture("{0} must not be zero.", parameterName ?? "The value"), parameterName);
        }
    }

    /// <summary>
    /// Throws <see cref="ArgumentException"/> when <paramref name="value"/> is not a UTC date.
    /// </summary>
    public static void IsUtcDateTime(DateTime value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
    {
        if (value.Kind != DateTimeKind.Utc)
        {
            throw new ArgumentException(StringHelper.FormatInvariantCulture("{0} must be a UTC date ({1} is {2}).", parameterName ?? "The value", value, value.Kind), parameterName);
        }
    }

    /// <summary>
    /// Throws <see cref="ArgumentOutOfRangeException"/> when <paramref name="value"/> is lower than <paramref name="minimum"/>.
    /// </summary>
    public static void IsGreaterOrEqualThan<T>(T value, T minimum, [CallerArgumentExpression(nameof(value))] string parameterName = null)
        where T : IComparable<T>
    {
        if (value.CompareTo(minimum) < 0)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, StringHelper.FormatInvariantCulture("{0} must be greater than or equal to {1}.", parameterName ?? "The value", minimum));
        }
    }
}

/// <summary>
/// An entity as the stores see it: identifier and parent identifier.
/// </summary>
public interface IEntityBase
{
    /// <summary>
    /// Gets the identifier.
    /// </summary>
    Guid Id { get; }

    /// <summary>
    /// Gets or sets the identifier of the parent entity.
    /// </summary>
    Guid? ParentId { get; set; }
}
