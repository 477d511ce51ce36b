// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.TimeSeries.
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution.TasksManagement;

namespace FendaVia.Influx.TimeSeries;

/// <summary>
/// How the values of several series at the same time are combined.
/// </summary>
public enum AggregationFunction
{
    /// <summary>Sum of the values.</summary>
    Sum,
}

/// <summary>
/// Context of one instant computation of a computed series.
/// </summary>
public interface IInstantComputeContext
{
}

/// <summary>
/// Collects the input series a computed series depends on.
/// </summary>
public interface ITimeSeriesDependencies
{
    /// <summary>
    /// Registers <paramref name="inputs"/> as inputs of <paramref name="timeSeries"/>; the series is disabled when an input is null.
    /// </summary>
    void RegisterNonNullTimeSeriesOrDisable(ScalarTimeSeries timeSeries, params ScalarTimeSeries[] inputs);
}

/// <summary>
/// Creates and combines data samples.
/// </summary>
public static class InfluxDataSampleHelper
{
    /// <summary>
    /// Creates a raw sample.
    /// </summary>
    public static DataSample<double> CreateRaw(DateTime time, double value, bool isValid = true)
    {
        return new DataSample<double>(time, value, isValid, false, DataSampleQuality.Raw);
    }

    /// <summary>
    /// Creates a sample with the given validity and quality.
    /// </summary>
    public static DataSample<double> CreateRaw(DateTime time, double value, bool isValid, DataSampleQuality quality)
    {
        return new DataSample<double>(time, value, isValid, false, quality);
    }

    /// <summary>
    /// Creates a valid raw sample holding a reference value (e.g. a spatial field).
    /// </summary>
    public static DataSample<T> CreateRaw<T>(DateTime time, T value)
        where T : class
    {
        return new DataSample<T>(time, value, true, false, DataSampleQuality.Raw);
    }

    /// <summary>
    /// Creates a sample that carries no value.
    /// </summary>
    public static DataSample<T> CreateMissing<T>(DateTime time)
    {
        return new DataSample<T>(time, default, false, true, DataSampleQuality.Raw);
    }

    /// <summary>
    /// Combines several series time by time: one sample per distinct time, aggregating the non-missing values found at
    /// that time (missing when there are none, estimated when some series have no value there).
    /// </summary>
    public static DataSample<double>[] AggregateTimeSeries(IEnumerable<DataSample<double>[]> timeSeries, AggregationFunction function)
    {
        var series = timeSeries.ToArray();
        return series
            .SelectMany(samples => samples)
            .GroupBy(sample => sample.Time)
            .OrderBy(group => group.Key)
            .Select(group =>
            {
                var values = group.Where(sample => sample.IsNotMissing()).ToArray();
                if (values.Length == 0)
                {
                    return CreateMissing<double>(group.Key);
                }

                var quality = values.ComputeDefaultDataSampleQualityMethod().WithEstimated(values.Length != series.Length);
                return CreateRaw(group.Key, values.Sum(sample => sample.Value), values.GetMergedValidity(), quality);
            })
            .ToArray();
    }
}

/// <summary>
/// How a model input value evolves between two samples.
/// </summary>
public enum ModelInputTimeSeriesStepType
{
    /// <summary>The value holds until the next sample.</summary>
    Constant,

    /// <summary>The value varies linearly to the next sample.</summary>
    Linear,
}

/// <summary>
/// Source of a series whose samples are written by a model run.
/// </summary>
public class ModelScalarDataSource : TimeSeriesDataSource
{
}

/// <summary>
/// Source of a table series whose samples are written by a model run.
/// </summary>
public class ModelTableDataSource : TimeSeriesDataSource
{
}

/// <summary>
/// A physical quantity (unit family) of series values.
/// </summary>
public class Quantity : InfluxEntity
{
    /// <summary>
    /// Gets or sets the standard code of the quantity.
    /// </summary>
    public string Mnemonic { get; set; }
}

/// <summary>
/// Marks an entity reference that must be set.
/// </summary>
public class RequiredEntityReferenceAttribute : Attribute
{
}

/// <summary>
/// A time series kept in memory: observed samples, and the samples of each forecast by forecast time.
/// </summary>
/// <typeparam name="T">The value type.</typeparam>
public class TimeSeriesBase<T> : InfluxEntity, ITimeSeriesBase
{
    private readonly SortedList<DateTime, DataSample<T>> observedSamples = new SortedList<DateTime, DataSample<T>>();
    private readonly SortedList<DateTime, SortedList<DateTime, DataSample<T>>> forecastSamples = new SortedList<DateTime, SortedList<DateTime, DataSample<T>>>();
    private TimeSeriesDataSource source;

    /// <summary>
    /// Gets or sets the quantity of the values.
    /// </summary>
    public Quantity Quantity { get; set; }

    /// <summary>
    /// Gets or sets the source of the series; the source is linked back to this series.
    /// </summary>
    public TimeSeriesDataSource Source
    {
        get => source;
        set
        {
            source = value;
            if (value != null)
            {
                value.TimeSeries = this;
            }
        }
    }

    /// <summary>
    /// Saves observed samples; a sample replaces the one stored at the same time.
    /// </summary>
    public Task SaveDataSamplesAsync(DataSample<T>[] dataSamples)
    {
        foreach (var sample in dataSamples)
        {
            observedSamples[sample.Time] = sample;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Saves the samples of a forecast; a sample replaces the one stored at the same time in that forecast.
    /// </summary>
    public Task SaveForecastDataSamplesAsync(ForecastDataSamples<T> forecastDataSamples)
    {
        var forecastTime = forecastDataSamples.Forecast.ForecastTime;
        if (!forecastSamples.TryGetValue(forecastTime, out var samples))
        {
            samples = new SortedList<DateTime, DataSample<T>>();
            forecastSamples.Add(forecastTime, samples);
        }

        foreach (var sample in forecastDataSamples.DataSamples)
        {
            samples[sample.Time] = sample;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns the observed samples from <paramref name="start"/> to <paramref name="end"/> (inclusive), in time order.
    /// </summary>
    /// <param name="start">The start of the window.</param>
    /// <param name="end">The end of the window.</param>
    /// <param name="includePreviousSample">Whether the last sample before <paramref name="start"/> is returned too.</param>
    public virtual DataSample<T>[] GetDataSamples(DateTime start, DateTime end, bool includePreviousSample = false)
    {
        return GetWindow(observedSamples, start, end, includePreviousSample);
    }

    /// <summary>
    /// Returns the best samples from <paramref name="start"/> to <paramref name="end"/> (inclusive), in time order: the
    /// observed sample where there is one, otherwise the sample of the latest forecast that has one.
    /// </summary>
    /// <param name="start">The start of the window.</param>
    /// <param name="end">The end of the window.</param>
    /// <param name="includePreviousSample">Whether the last sample before <paramref name="start"/> is returned too.</param>
    public virtual DataSample<T>[] GetBestDataSamples(DateTime start, DateTime end, bool includePreviousSample = false)
    {
        return GetWindow(GetBestSamples(), start, end, includePreviousSample);
    }

    /// <summary>
    /// Gets the times of the forecasts saved into the series, in order.
    /// </summary>
    public IReadOnlyList<DateTime> ForecastTimes => forecastSamples.Keys.ToArray();

    /// <summary>
    /// Returns the samples saved with the forecast of <paramref name="forecastTime"/>, in time order (none when there is
    /// no such forecast).
    /// </summary>
    public DataSample<T>[] GetForecastDataSamples(DateTime forecastTime)
    {
        return forecastSamples.TryGetValue(forecastTime, out var samples) ? samples.Values.ToArray() : Array.Empty<DataSample<T>>();
    }

    /// <summary>
    /// Returns the best sample in force at <paramref name="time"/> (the last one at or before it), or null.
    /// </summary>
    public DataSample<T> GetDataSample(DateTime time)
    {
        return GetBestSamples().Values.LastOrDefault(sample => sample.Time <= time);
    }

    /// <summary>
    /// Returns the last valid, non-missing best sample at or before <paramref name="time"/>, or null.
    /// </summary>
    public DataSample<T> GetValidDataSample(DateTime time)
    {
        return GetBestSamples().Values.LastOrDefault(sample => sample.Time <= time && sample.IsValidAndNotMissing());
    }

    /// <inheritdoc />
    public int DeleteDataSamples(DateTime start, DateTime end)
    {
        var deleted = RemoveWindow(observedSamples, start, end);
        foreach (var samples in forecastSamples.Values)
        {
            deleted += RemoveWindow(samples, start, end);
        }

        return deleted;
    }

    private SortedList<DateTime, DataSample<T>> GetBestSamples()
    {
        var best = new SortedList<DateTime, DataSample<T>>();
        foreach (var samples in forecastSamples.Values)
        {
            foreach (var sample in samples.Values)
            {
                best[sample.Time] = sample;
            }
        }

        foreach (var sample in observedSamples.Values)
        {
            best[sample.Time] = sample;
        }

        return best;
    }

    private static DataSample<T>[] GetWindow(SortedList<DateTime, DataSample<T>> samples, DateTime start, DateTime end, bool includePreviousSample)
    {
        var window = samples.Values.Where(sample => sample.Time >= start && sample.Time <= end).ToList();
        if (includePreviousSample)
        {
            var previous = samples.Values.LastOrDefault(sample => sample.Time < start);
            if (previous != null)
            {
                window.Insert(0, previous);
            }
        }

        return window.ToArray();
    }

    private static int RemoveWindow(SortedList<DateTime, DataSample<T>> samples, DateTime start, DateTime end)
    {
        var times = samples.Keys.Where(time => time >= start && time <= end).ToList();
        times.ForEach(time => samples.Remove(time));
        return times.Count;
    }
}

/// <summary>
/// Samples to save into one series.
/// </summary>
/// <typeparam name="T">The value type.</typeparam>
public class TimeSeriesDataSamples<T>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesDataSamples{T}"/> class.
    /// </summary>
    public TimeSeriesDataSamples(TimeSeriesBase<T> timeSeries, IEnumerable<DataSample<T>> dataSamples)
    {
        TimeSeries = timeSeries;
        DataSamples = dataSamples.ToArray();
    }

    /// <summary>
    /// Gets the series the samples belong to.
    /// </summary>
    public TimeSeriesBase<T> TimeSeries { get; }

    /// <summary>
    /// Gets the samples.
    /// </summary>
    public DataSample<T>[] DataSamples { get; }
}

/// <summary>
/// Gives a computed series the samples of its input series read in the window computed.
/// </summary>
public class TimeSeriesInputsDataSamples
{
    private readonly IReadOnlyDictionary<ScalarTimeSeries, DataSample<double>[]> samples;

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesInputsDataSamples"/> class over the samples read per input.
    /// </summary>
    public TimeSeriesInputsDataSamples(IReadOnlyDictionary<ScalarTimeSeries, DataSample<double>[]> samples)
    {
        this.samples = ValidationHelper.IsNotNull(samples);
    }

    /// <summary>
    /// Gets the times of the inputs' samples, in order.
    /// </summary>
    public DateTime[] Times => samples.Values.SelectMany(s => s).Select(s => s.Time).Distinct().Order().ToArray();

    /// <summary>
    /// Returns the sample of <paramref name="timeSeries"/> at <paramref name="time"/>, or null when it has none there or
    /// it is missing.
    /// </summary>
    public DataSample<double> GetNonMissingOrNull(ScalarTimeSeries timeSeries, DateTime time)
    {
        var sample = timeSeries != null && samples.TryGetValue(timeSeries, out var values) ? values.FirstOrDefault(s => s.Time == time) : null;
        return sample.IsNotMissing() ? sample : null;
    }
}

/// <summary>
/// Records the inputs of the computed series, as the platform does when it loads entities.
/// </summary>
public class TimeSeriesDependencies : ITimeSeriesDependencies
{
    /// <inheritdoc />
    public void RegisterNonNullTimeSeriesOrDisable(ScalarTimeSeries timeSeries, params ScalarTimeSeries[] inputs)
    {
        ValidationHelper.IsNotNull(timeSeries).ComputeInputs = inputs == null || inputs.Contains(null) ? null : inputs;
    }
}

/// <summary>
/// Values of a series at given times.
/// </summary>
/// <typeparam name="T">The value type.</typeparam>
public class TimeSeriesTimeValues<T>
{
}
