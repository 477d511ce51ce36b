// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Em2s.TimeSeries.
using System.Reflection;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution.TasksManagement;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Links a scalar series to the entity it is attached to under a tag.
/// </summary>
public class AttachedScalarTimeSeriesMapping : InfluxEntity
{
    /// <summary>
    /// Gets or sets the entity the series is attached to.
    /// </summary>
    public InfluxEntity OwnerEntity { get; set; }

    /// <summary>
    /// Gets the id of the owner entity (the value object criteria compare).
    /// </summary>
    public Guid? OwnerEntityReference => OwnerEntity?.Id;

    /// <summary>
    /// Gets or sets the tag the series is attached under.
    /// </summary>
    public string Tag { get; set; }

    /// <summary>
    /// Gets or sets the attached series.
    /// </summary>
    public ScalarTimeSeries TimeSeries { get; set; }
}

/// <summary>
/// Acquisition status of a connector or of one of its sources.
/// </summary>
public enum ConnectorStatus
{
    /// <summary>No acquisition yet.</summary>
    None,

    /// <summary>Acquisition running.</summary>
    Running,

    /// <summary>Acquisition ended.</summary>
    Ended,

    /// <summary>Acquisition failed.</summary>
    Fault,
}

/// <summary>
/// One time-stamped value of a series, with its validity, quality and missing flag.
/// </summary>
/// <typeparam name="T">The value type.</typeparam>
public class DataSample<T>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DataSample{T}"/> class.
    /// </summary>
    public DataSample(DateTime time, T value, bool isValid, bool isMissing, DataSampleQuality quality)
    {
        Time = time;
        Value = value;
        IsValid = isValid;
        IsMissing = isMissing;
        Quality = quality;
    }

    /// <summary>
    /// Gets the time of the sample.
    /// </summary>
    public DateTime Time { get; }

    /// <summary>
    /// Gets the value (default when missing).
    /// </summary>
    public T Value { get; }

    /// <summary>
    /// Gets a value indicating whether the value is valid.
    /// </summary>
    public bool IsValid { get; }

    /// <summary>
    /// Gets a value indicating whether the sample carries no value.
    /// </summary>
    public bool IsMissing { get; }

    /// <summary>
    /// Gets the quality of the value.
    /// </summary>
    public DataSampleQuality Quality { get; }

    /// <summary>
    /// Returns a copy of this sample (same time, validity and quality) holding another value.
    /// </summary>
    public DataSample<T> DuplicateWithValue(T value)
    {
        return new DataSample<T>(Time, value, IsValid, IsMissing, Quality);
    }
}

/// <summary>
/// Creates and inspects data samples.
/// </summary>
public static class DataSampleHelper
{
    /// <summary>
    /// Creates a valid raw sample.
    /// </summary>
    public static DataSample<double> CreateRaw(DateTime time, double value)
    {
        return new DataSample<double>(time, value, true, false, DataSampleQuality.Raw);
    }

    /// <summary>
    /// Whether the sample exists and carries a value.
    /// </summary>
    public static bool IsNotMissing<T>(this DataSample<T> sample)
    {
        return sample != null && !sample.IsMissing;
    }

    /// <summary>
    /// Whether the sample exists, carries a value and is valid.
    /// </summary>
    public static bool IsValidAndNotMissing<T>(this DataSample<T> sample)
    {
        return sample.IsNotMissing() && sample.IsValid;
    }

    /// <summary>
    /// Validity of a value computed from these samples: valid only when all of them are valid.
    /// </summary>
    public static bool GetMergedValidity<T>(this IEnumerable<DataSample<T>> samples)
    {
        return samples.All(s => s.IsValid);
    }

    /// <summary>
    /// Quality of a value computed from these samples: the union of their qualities.
    /// </summary>
    public static DataSampleQuality ComputeDefaultDataSampleQualityMethod<T>(this IEnumerable<DataSample<T>> samples)
    {
        return samples.Aggregate(DataSampleQuality.Raw, (quality, sample) => quality | sample.Quality);
    }

    /// <summary>
    /// Adds the estimated flag to the quality when <paramref name="estimated"/> is true.
    /// </summary>
    public static DataSampleQuality WithEstimated(this DataSampleQuality quality, bool estimated)
    {
        return estimated ? quality | DataSampleQuality.Estimated : quality;
    }
}

/// <summary>
/// Quality flags of a sample value.
/// </summary>
[Flags]
public enum DataSampleQuality
{
    /// <summary>Value as acquired.</summary>
    Raw = 0,

    /// <summary>Value estimated (e.g. computed from incomplete inputs).</summary>
    Estimated = 1,
}

/// <summary>
/// A reference to an entity by id.
/// </summary>
public interface IEntityReference
{
    /// <summary>
    /// Gets the id of the referenced entity, or null when the reference is empty.
    /// </summary>
    Guid? Id { get; }
}

/// <summary>
/// A connector source that reports its acquisition status.
/// </summary>
public interface IInfluxConnectorSource
{
    /// <summary>
    /// Gets the acquisition status.
    /// </summary>
    ConnectorStatus Status { get; }
}

/// <summary>
/// Context given to an Influx entity while it is saved.
/// </summary>
public interface IInfluxEntitySaveChangesContext : IEntitySavingContext
{
    /// <summary>
    /// Returns the entities of type <typeparamref name="T"/> whose parent is <paramref name="parentId"/>.
    /// </summary>
    T[] GetChildren<T>(Guid parentId);

    /// <summary>
    /// Returns all entities of type <typeparamref name="T"/>.
    /// </summary>
    IEnumerable<T> GetEntities<T>();

    /// <summary>
    /// Returns the quantity with the given standard mnemonic, or null.
    /// </summary>
    Quantity GetStandardQuantity(string mnemonic);
}

/// <summary>
/// In-memory save context over a configuration repository: series created while saving are added to the repository.
/// </summary>
public class EntitySaveChangesContext : IInfluxEntitySaveChangesContext
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EntitySaveChangesContext"/> class.
    /// </summary>
    public EntitySaveChangesContext(FendaVia.Influx.Configuration.Service.IConfigurationRepository repository, IServiceProvider serviceProvider)
    {
        Repository = ValidationHelper.IsNotNull(repository);
        ServiceProvider = serviceProvider;
    }

    /// <inheritdoc />
    public FendaVia.Influx.Configuration.Service.IConfigurationRepository Repository { get; }

    /// <inheritdoc />
    public IServiceProvider ServiceProvider { get; }

    /// <inheritdoc />
    public T GetService<T>() => ServiceProvider == null ? default : (T)ServiceProvider.GetService(typeof(T));

    /// <inheritdoc />
    public ScalarTimeSeries GetOrCreateAttachedSeries(InfluxEntity owner, string tag, string name)
    {
        ValidationHelper.IsNotNull(owner);
        var series = owner.GetAttachedScalarTimeSeries(tag)
            ?? GetEntities<AttachedScalarTimeSeriesMapping>().FirstOrDefault(m => m.OwnerEntityReference == owner.Id && m.Tag == tag)?.TimeSeries;
        if (series == null)
        {
            series = new ScalarTimeSeries { Name = name, Parent = owner, OwnerEntity = owner };
            Repository.Add(series);
            Repository.Add(new AttachedScalarTimeSeriesMapping { Name = tag, Parent = owner, OwnerEntity = owner, Tag = tag, TimeSeries = series });
        }

        owner.AttachScalarTimeSeries(tag, series);
        return series;
    }

    /// <inheritdoc />
    public T[] GetChildren<T>(Guid parentId) => Repository.GetChildren<T>(parentId, GetService<FendaVia.Em2s.Metadata.IModelMetadata>());

    /// <inheritdoc />
    public IEnumerable<T> GetEntities<T>() => Repository.Get(new FendaVia.Em2s.Metadata.ObjectCriteria()).OfType<T>();

    /// <inheritdoc />
    public Quantity GetStandardQuantity(string mnemonic) => GetEntities<Quantity>().FirstOrDefault(q => q.Mnemonic == mnemonic);
}

/// <summary>
/// A time series of any value type.
/// </summary>
public interface ITimeSeriesBase
{
    /// <summary>
    /// Deletes the observed and forecast samples from <paramref name="start"/> to <paramref name="end"/> (inclusive).
    /// </summary>
    /// <returns>The number of samples deleted.</returns>
    int DeleteDataSamples(DateTime start, DateTime end);
}

/// <summary>
/// A series whose values are key/value tables.
/// </summary>
public class KeyValueTableTimeSeries : FendaVia.Influx.TimeSeries.TimeSeriesBase<double>
{
    private readonly Dictionary<string, FendaVia.Influx.TimeSeries.TimeSeriesBase<double>> keySeries = new Dictionary<string, FendaVia.Influx.TimeSeries.TimeSeriesBase<double>>();

    /// <summary>
    /// Gets the keys that hold values.
    /// </summary>
    public IReadOnlyCollection<string> Keys => keySeries.Keys;

    /// <summary>
    /// Gets the values of one key, as a series created on first use.
    /// </summary>
    public FendaVia.Influx.TimeSeries.TimeSeriesBase<double> GetKeyTimeSeries(string key)
    {
        if (!keySeries.TryGetValue(key, out var series))
        {
            series = new FendaVia.Influx.TimeSeries.TimeSeriesBase<double> { Name = key, Parent = this };
            keySeries.Add(key, series);
        }

        return series;
    }
}

/// <summary>
/// A WGS84 position.
/// </summary>
public class Location
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Location"/> class.
    /// </summary>
    public Location(double latitude, double longitude)
    {
        Latitude = latitude;
        Longitude = longitude;
    }

    /// <summary>
    /// Gets or sets the latitude.
    /// </summary>
    public double Latitude { get; set; }

    /// <summary>
    /// Gets or sets the longitude.
    /// </summary>
    public double Longitude { get; set; }
}

/// <summary>
/// A mixed input giving the rain of one or more model catchments.
/// </summary>
public class RainBoundaryConfigurationTimeSeries : ModelMixedInputDouble
{
    /// <summary>
    /// Gets or sets the model catchment id, or several ids separated by commas.
    /// </summary>
    public string CatchmentId { get; set; }
}

/// <summary>
/// Reflection helpers.
/// </summary>
public static class ReflectionHelper
{
    /// <summary>
    /// Returns the public and non-public instance properties declared by <paramref name="type"/> and its base types,
    /// including explicit interface implementations.
    /// </summary>
    public static PropertyInfo[] GetProperties(Type type)
    {
        var properties = new List<PropertyInfo>();
        for (var current = type; current != null; current = current.BaseType)
        {
            properties.AddRange(current.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
        }

        return properties.ToArray();
    }
}

/// <summary>
/// A series of scalar values, observed and forecast, kept in memory.
/// </summary>
public class ScalarTimeSeries : FendaVia.Influx.TimeSeries.TimeSeriesBase<double>
{
    private readonly Func<TimeSeriesInputsDataSamples, DateTime, IInstantComputeContext, DataSample<double>> computeMethod;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScalarTimeSeries"/> class.
    /// </summary>
    public ScalarTimeSeries()
    {
    }

    /// <summary>
    /// Initializes a new computed series whose value at a time is given by <paramref name="computeMethod"/>.
    /// </summary>
    public ScalarTimeSeries(Func<TimeSeriesInputsDataSamples, DateTime, IInstantComputeContext, DataSample<double>> computeMethod)
    {
        this.computeMethod = computeMethod;
    }

    /// <summary>
    /// Gets or sets the short code of the series.
    /// </summary>
    public string Mnemonic { get; set; }

    /// <summary>
    /// Gets or sets the entity the series is attached to, if any.
    /// </summary>
    public InfluxEntity OwnerEntity { get; set; }

    /// <summary>
    /// Gets the id of the entity the series is attached to.
    /// </summary>
    public Guid? OwnerEntityReference => OwnerEntity?.Id;

    /// <summary>
    /// Gets or sets the inputs of a computed series registered when the platform loaded the entities; null when none
    /// were or the series is disabled (an input was null).
    /// </summary>
    internal ScalarTimeSeries[] ComputeInputs { get; set; }

    /// <summary>
    /// Returns the observed samples from <paramref name="start"/> to <paramref name="end"/> (inclusive); a computed
    /// series gives its compute method's values at the times of its inputs' observed samples in the window.
    /// </summary>
    public override DataSample<double>[] GetDataSamples(DateTime start, DateTime end, bool includePreviousSample = false)
    {
        return computeMethod == null ? base.GetDataSamples(start, end, includePreviousSample) : ComputeSamples(s => s.GetDataSamples(start, end));
    }

    /// <summary>
    /// Returns the best samples from <paramref name="start"/> to <paramref name="end"/> (inclusive); a computed series
    /// gives its compute method's values at the times of its inputs' best samples in the window.
    /// </summary>
    public override DataSample<double>[] GetBestDataSamples(DateTime start, DateTime end, bool includePreviousSample = false)
    {
        return computeMethod == null ? base.GetBestDataSamples(start, end, includePreviousSample) : ComputeSamples(s => s.GetBestDataSamples(start, end));
    }

    /// <summary>
    /// Whether the series has neither a source nor a compute method.
    /// </summary>
    public bool HasNoSourceAndIsNotComputed()
    {
        return Source == null && computeMethod == null;
    }

    /// <summary>
    /// Computes the value at <paramref name="time"/> with the compute method of a computed series.
    /// </summary>
    public DataSample<double> Compute(TimeSeriesInputsDataSamples inputs, DateTime time, IInstantComputeContext context)
    {
        return computeMethod?.Invoke(inputs, time, context);
    }

    /// <summary>
    /// Sets the source created by <paramref name="createSource"/> when the series has no source of its own
    /// (no source and not computed, or the default model source).
    /// </summary>
    public ScalarTimeSeries AssignSourceIfNotConfigured(Func<TimeSeriesDataSource> createSource)
    {
        if (HasNoSourceAndIsNotComputed() || Source is ModelScalarDataSource)
        {
            Source = createSource();
        }

        return this;
    }

    /// <summary>
    /// Sets a model source when the series has no source and is not computed.
    /// </summary>
    public ScalarTimeSeries AssignModelSourceIfNotConfigured()
    {
        if (HasNoSourceAndIsNotComputed())
        {
            Source = new ModelScalarDataSource();
        }

        return this;
    }

    /// <summary>
    /// Sets the quantity given by <paramref name="getQuantity"/> when the series has none.
    /// </summary>
    public ScalarTimeSeries AssignStandardQuantityIfNotConfigured(Func<Quantity> getQuantity)
    {
        if (Quantity == null)
        {
            Quantity = getQuantity();
        }

        return this;
    }

    private DataSample<double>[] ComputeSamples(Func<ScalarTimeSeries, DataSample<double>[]> read)
    {
        var inputs = new TimeSeriesInputsDataSamples((ComputeInputs ?? Array.Empty<ScalarTimeSeries>()).Distinct().ToDictionary(s => s, read));
        return inputs.Times.Select(time => Compute(inputs, time, null)).ToArray();
    }
}

/// <summary>
/// A series of spatial fields on a grid.
/// </summary>
public class SpatialTimeSeries : FendaVia.Influx.TimeSeries.TimeSeriesBase<SpatialField>
{
    /// <summary>
    /// Gets or sets the grid of the fields.
    /// </summary>
    public SpatialGridInflux SpatialGrid { get; set; }
}

/// <summary>
/// Names a standard quantity for a series property.
/// </summary>
public class StandardInfluxQuantityAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="StandardInfluxQuantityAttribute"/> class.
    /// </summary>
    public StandardInfluxQuantityAttribute(string quantity)
    {
        Quantity = quantity;
    }

    /// <summary>
    /// Gets the standard quantity mnemonic.
    /// </summary>
    public string Quantity { get; }
}

/// <summary>
/// A field of a table series.
/// </summary>
public class TableField
{
}

/// <summary>
/// The source of a time series: where its samples come from. Samples saved through it are written into its series.
/// </summary>
public abstract class TimeSeriesDataSource : InfluxEntity
{
    /// <summary>
    /// Gets the series this source feeds (set when the source is assigned to a series).
    /// </summary>
    public ITimeSeriesBase TimeSeries { get; internal set; }

    /// <summary>
    /// Writes samples into the series: samples at or before <paramref name="forecastTime"/> as observed, later
    /// samples as the forecast made at <paramref name="forecastTime"/>.
    /// </summary>
    public virtual void SaveDataSamples<T>(IEnumerable<DataSample<T>> samples, DateTime forecastTime)
    {
        var series = (FendaVia.Influx.TimeSeries.TimeSeriesBase<T>)TimeSeries;
        var observed = samples.Where(s => s.Time <= forecastTime).ToArray();
        var forecast = samples.Where(s => s.Time > forecastTime).ToArray();
        if (observed.Length > 0)
        {
            series.SaveDataSamplesAsync(observed).GetAwaiter().GetResult();
        }

        if (forecast.Length > 0)
        {
            series.SaveForecastDataSamplesAsync(new ForecastDataSamples<T>(new Forecast(forecastTime), forecast)).GetAwaiter().GetResult();
        }
    }
}

/// <summary>
/// A series source fed by a data connector.
/// </summary>
/// <typeparam name="T">The value type.</typeparam>
public class TimeSeriesDataConnectorSource<T> : TimeSeriesDataSource
{
    /// <summary>
    /// Gets or sets the offset added to the acquired values (after <see cref="DataScale"/>).
    /// </summary>
    public double DataOffset { get; set; }

    /// <summary>
    /// Gets or sets the factor the acquired values are multiplied by.
    /// </summary>
    public double DataScale { get; set; } = 1;

    /// <summary>
    /// Gets the connector feeding this source.
    /// </summary>
    protected virtual FendaVia.Em2s.DataConnector DataConnectorCore => null;

    /// <summary>
    /// Validates the source.
    /// </summary>
    public virtual void Validate(IObjectValidationContext context)
    {
    }

    /// <summary>
    /// Writes the acquired samples into the series, numeric values scaled by <see cref="DataScale"/> and shifted by
    /// <see cref="DataOffset"/>.
    /// </summary>
    public override void SaveDataSamples<TSample>(IEnumerable<DataSample<TSample>> samples, DateTime forecastTime)
    {
        if (samples is IEnumerable<DataSample<double>> values)
        {
            base.SaveDataSamples(values.Select(s => s.DuplicateWithValue(s.Value * DataScale + DataOffset)), forecastTime);
            return;
        }

        base.SaveDataSamples(samples, forecastTime);
    }
}
