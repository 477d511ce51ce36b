// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace Lordetro.Em2s.Application.TimeSeries.
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Configuration.Service;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution.TasksManagement;

namespace Lordetro.Em2s.Application.TimeSeries;

/// <summary>
/// An entity grouping catchments (its children).
/// </summary>
public class CatchmentCollection : InfluxEntity
{
    /// <summary>
    /// Returns the catchments among <paramref name="entities"/> whose parent is this collection.
    /// </summary>
    public FendaVia.Influx.Entities.Catchment[] GetSubCatchments(IEnumerable<IEntityBase> entities)
    {
        return entities.OfType<FendaVia.Influx.Entities.Catchment>().Where(c => c.Parent != null && c.Parent.Id == Id).ToArray();
    }
}

/// <summary>
/// A compute queued for saved samples of a series.
/// </summary>
/// <param name="TimeSeries">The series the samples were saved into.</param>
/// <param name="ForecastTime">The forecast time the samples were saved with.</param>
public record DispatchedCompute(ITimeSeriesBase TimeSeries, DateTime ForecastTime);

/// <summary>
/// Queues the computes that follow saved samples (the series depending on them); here it records them.
/// </summary>
public class ComputeDispatcher : IDisposable
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ComputeDispatcher"/> class.
    /// </summary>
    public ComputeDispatcher(string name, bool asyncMode)
    {
        Name = name;
        AsyncMode = asyncMode;
    }

    /// <summary>
    /// Gets the name of the dispatcher (the task that saves the samples).
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets a value indicating whether the computes run asynchronously.
    /// </summary>
    public bool AsyncMode { get; }

    /// <summary>
    /// Gets the computes queued so far.
    /// </summary>
    public IList<DispatchedCompute> Computes { get; } = new List<DispatchedCompute>();

    /// <summary>
    /// Gets a value indicating whether the dispatcher was disposed (its computes sent).
    /// </summary>
    public bool IsDisposed { get; private set; }

    /// <summary>
    /// Queues the computes following observed and forecast samples saved into <paramref name="timeSeries"/>.
    /// </summary>
    public void AppendObservedAndForecastCompute<T>(IEnumerable<DataSample<T>> dataSamples, DateTime forecastTime, ITimeSeriesBase timeSeries)
    {
        Computes.Add(new DispatchedCompute(timeSeries, forecastTime));
    }

    /// <inheritdoc />
    public void Dispose()
    {
        IsDisposed = true;
    }
}

/// <summary>
/// In-memory compute dispatcher factory: keeps the dispatchers created from it.
/// </summary>
public class ComputeDispatcherFactory : IComputeDispatcherFactory
{
    /// <summary>
    /// Gets the dispatchers created from this factory.
    /// </summary>
    public IList<ComputeDispatcher> Dispatchers { get; } = new List<ComputeDispatcher>();
}

/// <summary>
/// Creates compute dispatchers from a factory.
/// </summary>
public static class IComputeDispatcherFactoryExtensions
{
    /// <summary>
    /// Creates a dispatcher named <paramref name="name"/>; an in-memory factory keeps it.
    /// </summary>
    public static ComputeDispatcher Create(this IComputeDispatcherFactory factory, string name, bool asyncMode = false)
    {
        var dispatcher = new ComputeDispatcher(name, asyncMode);
        (factory as ComputeDispatcherFactory)?.Dispatchers.Add(dispatcher);
        return dispatcher;
    }
}

/// <summary>
/// Context given to an entity while it is saved.
/// </summary>
public interface IEntitySavingContext
{
    /// <summary>
    /// Gets the repository of the configuration being saved.
    /// </summary>
    IConfigurationRepository Repository { get; }

    /// <summary>
    /// Gets the services of the platform.
    /// </summary>
    IServiceProvider ServiceProvider { get; }

    /// <summary>
    /// Returns the service of type <typeparamref name="T"/>, or null.
    /// </summary>
    T GetService<T>();

    /// <summary>
    /// Returns the scalar series attached to <paramref name="owner"/> under <paramref name="tag"/>, creating it (named
    /// <paramref name="name"/>) with its mapping when there is none.
    /// </summary>
    ScalarTimeSeries GetOrCreateAttachedSeries(InfluxEntity owner, string tag, string name);
}

/// <summary>
/// A data connector as the scheduler sees it.
/// </summary>
public interface IInfluxConnector
{
    /// <summary>
    /// Gets the acquisition status.
    /// </summary>
    ConnectorStatus Status { get; }
}

/// <summary>
/// A task run by the scheduler.
/// </summary>
public interface IScheduledTask
{
    /// <summary>
    /// Gets or sets the schedule of the task.
    /// </summary>
    InfluxSchedulerConfiguration InfluxScheduler { get; set; }
}

/// <summary>
/// Manages the samples of the series.
/// </summary>
public interface ITimeSeriesManager
{
    /// <summary>
    /// Deletes the samples described by <paramref name="criteria"/>.
    /// </summary>
    Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options, CancellationToken cancellationToken);
}

/// <summary>
/// In-memory time series manager: works directly on the series.
/// </summary>
public class TimeSeriesManager : ITimeSeriesManager
{
    /// <inheritdoc />
    public Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options, CancellationToken cancellationToken)
    {
        var deleted = 0;
        foreach (var deletion in criteria.TimeSeries)
        {
            cancellationToken.ThrowIfCancellationRequested();
            deleted += deletion.TimeSeries.DeleteDataSamples(deletion.Criteria.Start, deletion.Criteria.End);
        }

        return Task.FromResult(new DeletedDataSamplesResult { DeletedDataSamplesCount = deleted });
    }
}

/// <summary>
/// A connector acquiring data on a schedule.
/// </summary>
public class InfluxDataConnector : DataConnector
{
    /// <summary>
    /// Gets or sets the schedule of the acquisition.
    /// </summary>
    public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

    /// <summary>
    /// Gets the end of the last acquisition window, or null before the first acquisition.
    /// </summary>
    public DateTime? LastAcquisitionEndTime { get; private set; }

    /// <summary>
    /// Gets or sets the acquisition status.
    /// </summary>
    public ConnectorStatus Status { get; set; }

    /// <summary>
    /// Records the end of the last acquisition window.
    /// </summary>
    public void SetLastAcquisitionEndTime(DateTime time)
    {
        LastAcquisitionEndTime = time;
    }

    /// <summary>
    /// Runs the save step of the connector.
    /// </summary>
    internal void SaveConnector(IEntitySavingContext context) => OnSave(context);

    /// <summary>
    /// Called when the connector is saved.
    /// </summary>
    protected virtual void OnSave(IEntitySavingContext context)
    {
    }
}

/// <summary>
/// Checks that a time span is positive.
/// </summary>
public class PositiveTimeSpanAttribute : Attribute
{
    /// <summary>
    /// Gets or sets a value indicating whether zero is allowed.
    /// </summary>
    public bool AllowZero { get; set; }
}

/// <summary>
/// The samples to delete from one series.
/// </summary>
public class TimeSeriesDataSamplesDeletion
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesDataSamplesDeletion"/> class.
    /// </summary>
    public TimeSeriesDataSamplesDeletion(ITimeSeriesBase timeSeries, DataSamplesDeletionCriteria criteria)
    {
        TimeSeries = timeSeries;
        Criteria = criteria;
    }

    /// <summary>
    /// Gets the series.
    /// </summary>
    public ITimeSeriesBase TimeSeries { get; }

    /// <summary>
    /// Gets the window of the samples to delete.
    /// </summary>
    public DataSamplesDeletionCriteria Criteria { get; }
}

/// <summary>
/// The samples to delete, series by series.
/// </summary>
public class TimeSeriesDataSamplesDeletionCriteria
{
    /// <summary>
    /// Gets the deletions, one per series.
    /// </summary>
    public List<TimeSeriesDataSamplesDeletion> TimeSeries { get; } = new List<TimeSeriesDataSamplesDeletion>();
}

/// <summary>
/// Options of a sample deletion.
/// </summary>
public class TimeSeriesDataSamplesDeletionOptions
{
    /// <summary>
    /// Gets or sets how many series may be processed at once.
    /// </summary>
    public int MaxDegreeOfParallelism { get; set; }
}
