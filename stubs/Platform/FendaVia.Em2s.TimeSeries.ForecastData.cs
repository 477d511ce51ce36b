// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Em2s.TimeSeries.ForecastData.
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution.TasksManagement;

namespace FendaVia.Em2s.TimeSeries.ForecastData;

/// <summary>
/// The time window of the samples to delete from a series.
/// </summary>
public class DataSamplesDeletionCriteria
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DataSamplesDeletionCriteria"/> class.
    /// </summary>
    public DataSamplesDeletionCriteria(DateTime start, DateTime end)
    {
        Start = start;
        End = end;
    }

    /// <summary>
    /// Gets the start of the window (inclusive).
    /// </summary>
    public DateTime Start { get; }

    /// <summary>
    /// Gets the end of the window (inclusive).
    /// </summary>
    public DateTime End { get; }
}

/// <summary>
/// The outcome of a sample deletion.
/// </summary>
public class DeletedDataSamplesResult
{
    /// <summary>
    /// Gets or sets the number of samples deleted.
    /// </summary>
    public int DeletedDataSamplesCount { get; set; }
}

/// <summary>
/// Identifies a forecast by the time it was made.
/// </summary>
public class Forecast
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Forecast"/> class.
    /// </summary>
    public Forecast(DateTime forecastTime)
    {
        ForecastTime = forecastTime;
    }

    /// <summary>
    /// Gets the time the forecast was made.
    /// </summary>
    public DateTime ForecastTime { get; }
}

/// <summary>
/// The samples of one forecast.
/// </summary>
/// <typeparam name="T">The value type.</typeparam>
public class ForecastDataSamples<T>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ForecastDataSamples{T}"/> class.
    /// </summary>
    public ForecastDataSamples(Forecast forecast, DataSample<T>[] dataSamples)
    {
        Forecast = forecast;
        DataSamples = dataSamples;
    }

    /// <summary>
    /// Gets the forecast the samples belong to.
    /// </summary>
    public Forecast Forecast { get; }

    /// <summary>
    /// Gets the forecast samples.
    /// </summary>
    public DataSample<T>[] DataSamples { get; }
}
