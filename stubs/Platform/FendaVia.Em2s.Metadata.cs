// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Em2s.Metadata.
using System.Collections.ObjectModel;
using System.Reflection;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Metadata;

/// <summary>
/// Describes the entity types of the configuration model.
/// </summary>
public interface IModelMetadata
{
}

/// <summary>
/// Criteria of a repository query: the types wanted and the property values they must have.
/// </summary>
public class ObjectCriteria
{
    /// <summary>
    /// Gets the types wanted; an object matches when it is an instance of one of them (any type when empty).
    /// </summary>
    public Collection<Type> Types { get; } = new Collection<Type>();

    /// <summary>
    /// Gets the property values an object must have, all of them.
    /// </summary>
    public Collection<ObjectPropertyCriteria> Properties { get; } = new Collection<ObjectPropertyCriteria>();

    /// <summary>
    /// Gets or sets a value indicating whether embedded objects are returned as objects of their own.
    /// </summary>
    public bool FlattenEmbedded { get; set; }

    /// <summary>
    /// Tells whether <paramref name="value"/> meets the types and every property criteria.
    /// </summary>
    public bool IsMatch(object value)
    {
        if (value == null)
        {
            return false;
        }

        return (Types.Count == 0 || Types.Any(type => type.IsInstanceOfType(value)))
            && Properties.All(property => property.IsMatch(value));
    }
}

/// <summary>
/// A property value wanted by an <see cref="ObjectCriteria"/>.
/// </summary>
public class ObjectPropertyCriteria
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectPropertyCriteria"/> class.
    /// </summary>
    public ObjectPropertyCriteria(string propertyName, object value)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(propertyName);
        PropertyName = propertyName;
        Value = value;
    }

    /// <summary>
    /// Gets the name of the property.
    /// </summary>
    public string PropertyName { get; }

    /// <summary>
    /// Gets the wanted value.
    /// </summary>
    public object Value { get; }

    /// <summary>
    /// Tells whether the property of <paramref name="value"/> has the wanted value; an entity or entity reference
    /// compares by its id, and an object without the property does not match.
    /// </summary>
    public bool IsMatch(object value)
    {
        var property = value?.GetType().GetProperty(PropertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (property == null)
        {
            return false;
        }

        return Equals(Normalize(property.GetValue(value)), Normalize(Value));
    }

    private static object Normalize(object value) => value switch
    {
        IEntityBase entity => entity.Id,
        IEntityReference reference => reference.Id,
        _ => value,
    };
}
