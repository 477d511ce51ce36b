// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.Model.
using System.Globalization;

namespace FendaVia.Influx.Model;

/// <summary>
/// An element of a hydraulic network structure (node, link or catchment), identified by its id in the model.
/// </summary>
public class NetworkElement
{
    /// <summary>
    /// Gets or sets the id of the element in the model (its name in the engine input).
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Gets the additional properties read from the model, by name.
    /// </summary>
    public NetworkElementProperties ExtendedProperties { get; } = new NetworkElementProperties();
}

/// <summary>
/// Additional properties of a network element, stored as invariant-culture strings by name.
/// </summary>
public class NetworkElementProperties : Dictionary<string, string>
{
    /// <summary>
    /// Gets the property as a number, or null when it is missing or not a number.
    /// </summary>
    public double? GetDouble(string name)
    {
        if (TryGetValue(name, out var text) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
        {
            return value;
        }

        return null;
    }
}

/// <summary>
/// A value at a time.
/// </summary>
/// <typeparam name="T">The type of the value.</typeparam>
public class TimeValue<T>
{
    /// <summary>
    /// Gets or sets the time.
    /// </summary>
    public DateTime Time { get; set; }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    public T Value { get; set; }

    /// <summary>
    /// Creates a value at a time.
    /// </summary>
    public static TimeValue<T> Create(DateTime time, T value)
    {
        return new TimeValue<T> { Time = time, Value = value };
    }
}
