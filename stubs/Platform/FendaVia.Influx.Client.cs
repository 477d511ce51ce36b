// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.Client.
using System.Globalization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Client;

/// <summary>
/// A data sample with its value formatted for display.
/// </summary>
public class FormattedDataSample
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FormattedDataSample"/> class.
    /// </summary>
    public FormattedDataSample(DateTime time, double value, string formattedValue)
    {
        Time = time;
        Value = value;
        FormattedValue = formattedValue;
    }

    /// <summary>
    /// Gets the sample time.
    /// </summary>
    public DateTime Time { get; }

    /// <summary>
    /// Gets the sample value.
    /// </summary>
    public double Value { get; }

    /// <summary>
    /// Gets the value formatted for display.
    /// </summary>
    public string FormattedValue { get; }
}

/// <summary>
/// A value at one instant as the client shows it; an empty value has a time but no value.
/// </summary>
public class ClientInstantValue
{
    private ClientInstantValue(DateTime time)
    {
        Time = time;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientInstantValue"/> class from a formatted sample.
    /// </summary>
    public ClientInstantValue(FormattedDataSample sample)
    {
        ArgumentNullException.ThrowIfNull(sample);

        Time = sample.Time;
        Value = sample.Value;
        FormattedValue = sample.FormattedValue;
    }

    /// <summary>
    /// Gets the time of the value.
    /// </summary>
    public DateTime Time { get; }

    /// <summary>
    /// Gets the value; null for an empty value.
    /// </summary>
    public double? Value { get; }

    /// <summary>
    /// Gets the value formatted for display; null for an empty value.
    /// </summary>
    public string FormattedValue { get; }

    /// <summary>
    /// Gets a value indicating whether the value is empty.
    /// </summary>
    public bool IsEmpty => Value == null;

    /// <summary>
    /// Creates an empty value at <paramref name="time"/>.
    /// </summary>
    public static ClientInstantValue CreateEmptyWithTime(DateTime time) => new ClientInstantValue(time);
}

/// <summary>
/// Formats the samples of a series for display.
/// </summary>
public interface IFormattedDataSampleConverter
{
    /// <summary>
    /// Formats <paramref name="sample"/>, a sample of <paramref name="timeSeries"/>.
    /// </summary>
    FormattedDataSample GetFormattedDataSample(ScalarTimeSeries timeSeries, DataSample<double> sample);
}

/// <summary>
/// <see cref="IFormattedDataSampleConverter"/> that formats values in the current culture.
/// </summary>
public class FormattedDataSampleConverter : IFormattedDataSampleConverter
{
    /// <inheritdoc />
    public FormattedDataSample GetFormattedDataSample(ScalarTimeSeries timeSeries, DataSample<double> sample)
    {
        ArgumentNullException.ThrowIfNull(sample);
        return new FormattedDataSample(sample.Time, sample.Value, sample.Value.ToString(CultureInfo.CurrentCulture));
    }
}

/// <summary>
/// A link of a network model, from an upstream node to a downstream node.
/// </summary>
public class NetworkLink : InfluxEntity
{
    /// <summary>
    /// Gets or sets the upstream node.
    /// </summary>
    public NetworkNode UpstreamNode { get; set; }

    /// <summary>
    /// Gets or sets the downstream node.
    /// </summary>
    public NetworkNode DownstreamNode { get; set; }
}

/// <summary>
/// A section of a sewer profile.
/// </summary>
public class SewerSection
{
    /// <summary>
    /// Gets or sets the section name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the length: of the conduit, or for a gate its distance from the start of the profile.
    /// </summary>
    public double Length { get; set; }
}

/// <summary>
/// A conduit of a sewer profile: its levels at both ends.
/// </summary>
public class SewerConduit : SewerSection
{
    /// <summary>
    /// Gets or sets the ground level upstream.
    /// </summary>
    public double UpstreamGround { get; set; }

    /// <summary>
    /// Gets or sets the invert level upstream.
    /// </summary>
    public double UpstreamInvert { get; set; }

    /// <summary>
    /// Gets or sets the roof level upstream.
    /// </summary>
    public double UpstreamRoof { get; set; }

    /// <summary>
    /// Gets or sets the water level upstream.
    /// </summary>
    public ClientInstantValue UpstreamLevel { get; set; }

    /// <summary>
    /// Gets or sets the ground level downstream.
    /// </summary>
    public double DownstreamGround { get; set; }

    /// <summary>
    /// Gets or sets the invert level downstream.
    /// </summary>
    public double DownstreamInvert { get; set; }

    /// <summary>
    /// Gets or sets the roof level downstream.
    /// </summary>
    public double DownstreamRoof { get; set; }

    /// <summary>
    /// Gets or sets the water level downstream.
    /// </summary>
    public ClientInstantValue DownstreamLevel { get; set; }
}

/// <summary>
/// A gate (weir or orifice) of a sewer profile.
/// </summary>
public class SewerGate : SewerSection
{
    /// <summary>
    /// Gets or sets the opening height.
    /// </summary>
    public double Height { get; set; }

    /// <summary>
    /// Gets or sets the invert level.
    /// </summary>
    public double Invert { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the gate is drawn on the upstream side of its node (true) or downstream (false).
    /// </summary>
    public bool InvertedInvert { get; set; }

    /// <summary>
    /// Gets or sets the level of the gate edge; null when unknown.
    /// </summary>
    public double? Position { get; set; }
}
