// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.Execution.
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Core.Common.TypeConverters;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution.TasksManagement;

namespace FendaVia.Influx.Execution;

/// <summary>
/// Creates the dispatchers that queue the computes following saved samples.
/// </summary>
public interface IComputeDispatcherFactory
{
}

/// <summary>
/// The entities a task execution works on.
/// </summary>
public interface IExecutionEntityStore
{
    /// <summary>
    /// Gets all the entities of the store.
    /// </summary>
    IEnumerable<EntityBase> Entities { get; }

    /// <summary>
    /// Gets the direct children of an entity that are of type <typeparamref name="T"/>.
    /// </summary>
    IEnumerable<T> GetChildren<T>(IEntityBase parent);

    /// <summary>
    /// Gets the descendants (children, grand-children...) of an entity that are of type <typeparamref name="T"/>.
    /// </summary>
    IEnumerable<T> FindDescendant<T>(IEntityBase ancestor);
}

/// <summary>
/// An entity store over a list of entities, linked by their <see cref="EntityBase.Parent"/>.
/// </summary>
public class ExecutionEntityStore : IExecutionEntityStore
{
    private readonly List<EntityBase> entities;

    /// <summary>
    /// Initializes a new instance of the <see cref="ExecutionEntityStore"/> class.
    /// </summary>
    public ExecutionEntityStore(IEnumerable<EntityBase> entities)
    {
        this.entities = entities?.ToList() ?? new List<EntityBase>();
    }

    /// <inheritdoc />
    public IEnumerable<EntityBase> Entities => entities;

    /// <inheritdoc />
    public IEnumerable<T> GetChildren<T>(IEntityBase parent)
    {
        ArgumentNullException.ThrowIfNull(parent);
        return entities.Where(e => e.Parent != null && e.Parent.Id == parent.Id).OfType<T>().ToList();
    }

    /// <inheritdoc />
    public IEnumerable<T> FindDescendant<T>(IEntityBase ancestor)
    {
        ArgumentNullException.ThrowIfNull(ancestor);
        return entities.Where(e => IsDescendantOf(e, ancestor)).OfType<T>().ToList();
    }

    private static bool IsDescendantOf(EntityBase entity, IEntityBase ancestor)
    {
        for (var parent = entity.Parent; parent != null; parent = parent.Parent)
        {
            if (parent.Id == ancestor.Id)
            {
                return true;
            }
        }

        return false;
    }
}

/// <summary>
/// What a task gets when it is executed: time, parameters, progress, entities, repositories, services and cancellation.
/// </summary>
public interface IInfluxTaskExecutionContext
{
    /// <summary>
    /// Gets the time the task runs for (UTC).
    /// </summary>
    DateTime CurrentTime { get; }

    /// <summary>
    /// Gets a value indicating whether the task runs at the start of the platform.
    /// </summary>
    bool IsStartupTask { get; }

    /// <summary>
    /// Gets the token that cancels the task.
    /// </summary>
    CancellationToken CancellationToken { get; }

    /// <summary>
    /// Gets the parameters given by the user for a manual run, or null for a scheduled run.
    /// </summary>
    TaskUserParameters Parameters { get; }

    /// <summary>
    /// Gets the progress of the task.
    /// </summary>
    TaskProgress Progress { get; }

    /// <summary>
    /// Gets the entities the task works on.
    /// </summary>
    IExecutionEntityStore EntityStore { get; }

    /// <summary>
    /// Gets the repository of the model executions.
    /// </summary>
    IModelExecutionRepository ModelExecutionRepository { get; }

    /// <summary>
    /// Gets the platform services.
    /// </summary>
    IServiceProvider ServiceProvider { get; }

    /// <summary>
    /// Gets the factory of the compute dispatchers.
    /// </summary>
    IComputeDispatcherFactory ComputeDispatcherFactory { get; }

    /// <summary>
    /// Gets the simulation the task runs in, or null outside a simulation.
    /// </summary>
    InfluxSimulation Simulation { get; }
}

/// <summary>
/// A task execution context whose values are set by the caller.
/// </summary>
public class InfluxTaskExecutionContext : IInfluxTaskExecutionContext
{
    /// <inheritdoc />
    public DateTime CurrentTime { get; set; }

    /// <inheritdoc />
    public bool IsStartupTask { get; set; }

    /// <inheritdoc />
    public CancellationToken CancellationToken { get; set; }

    /// <inheritdoc />
    public TaskUserParameters Parameters { get; set; }

    /// <inheritdoc />
    public TaskProgress Progress { get; set; } = new TaskProgress(string.Empty);

    /// <inheritdoc />
    public IExecutionEntityStore EntityStore { get; set; } = new ExecutionEntityStore(null);

    /// <inheritdoc />
    public IModelExecutionRepository ModelExecutionRepository { get; set; } = new ModelExecutionRepository();

    /// <inheritdoc />
    public IServiceProvider ServiceProvider { get; set; }

    /// <inheritdoc />
    public IComputeDispatcherFactory ComputeDispatcherFactory { get; set; }

    /// <inheritdoc />
    public InfluxSimulation Simulation { get; set; }
}

/// <summary>
/// Stores and finds the executions of the models.
/// </summary>
public interface IModelExecutionRepository
{
    /// <summary>
    /// Creates a new execution of a model, with a new id. It is stored when it is saved.
    /// </summary>
    T CreateNewModelExecution<T>(FendaVia.Influx.Entities.Model model, string name, DateTime forecastTime)
        where T : ModelExecution, new();

    /// <summary>
    /// Gets the saved executions of type <typeparamref name="T"/> that match the criteria, by increasing id.
    /// </summary>
    IEnumerable<T> GetModelExecution<T>(ModelExecutionCriteria criteria)
        where T : ModelExecution;

    /// <summary>
    /// Saves an execution.
    /// </summary>
    void Save(ModelExecution modelExecution);

    /// <summary>
    /// Deletes the saved executions of type <typeparamref name="T"/> of a model whose forecast time is before a time.
    /// </summary>
    void DeleteHistory<T>(DateTime before, FendaVia.Influx.Entities.Model model)
        where T : ModelExecution;
}

/// <summary>
/// An in-memory repository of model executions.
/// </summary>
public class ModelExecutionRepository : IModelExecutionRepository
{
    private readonly List<ModelExecution> executions = new List<ModelExecution>();
    private int lastId;

    /// <inheritdoc />
    public T CreateNewModelExecution<T>(FendaVia.Influx.Entities.Model model, string name, DateTime forecastTime)
        where T : ModelExecution, new()
    {
        ArgumentNullException.ThrowIfNull(model);
        var execution = new T
        {
            Id = Interlocked.Increment(ref lastId),
            Name = name,
            Model = model,
            ModelVersion = model.ModelVersion,
            ForecastTime = forecastTime,
        };

        if (execution.RunDirectory == null)
        {
            var folderName = string.Concat((model.Name ?? model.Id.ToString()).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            execution.RunDirectory = Path.Combine(InfluxEnvironment.DataDirectory, "Executions", folderName, execution.Id.ToString("00000000", System.Globalization.CultureInfo.InvariantCulture));
        }

        return execution;
    }

    /// <inheritdoc />
    public IEnumerable<T> GetModelExecution<T>(ModelExecutionCriteria criteria)
        where T : ModelExecution
    {
        ArgumentNullException.ThrowIfNull(criteria);
        lock (executions)
        {
            return executions.OfType<T>().Where(criteria.IsMatch).OrderBy(e => e.Id).ToList();
        }
    }

    /// <inheritdoc />
    public void Save(ModelExecution modelExecution)
    {
        ArgumentNullException.ThrowIfNull(modelExecution);
        lock (executions)
        {
            if (!executions.Contains(modelExecution))
            {
                executions.Add(modelExecution);
            }
        }
    }

    /// <inheritdoc />
    public void DeleteHistory<T>(DateTime before, FendaVia.Influx.Entities.Model model)
        where T : ModelExecution
    {
        ArgumentNullException.ThrowIfNull(model);
        lock (executions)
        {
            executions.RemoveAll(e => e is T && e.Model?.Id == model.Id && e.ForecastTime < before);
        }
    }
}

/// <summary>
/// Tracks the changes of time series that models depend on.
/// </summary>
public interface ITimeSeriesTrackerManager
{
    /// <summary>
    /// Registers the series an owner (a model) depends on.
    /// </summary>
    void RegisterDependencies(Guid ownerId, IEnumerable<ITimeSeriesBase> timeSeries, bool includeForecast);

    /// <summary>
    /// Gets the changes of the series the owner depends on that are not committed yet, or null.
    /// </summary>
    TimeSeriesTrackerChangeSet GetChanges(Guid ownerId);

    /// <summary>
    /// Commits a change set, so its changes are not returned again.
    /// </summary>
    void CommitChangeSet(TimeSeriesTrackerChangeSet changeSet);
}

/// <summary>
/// Options of the asynchronous (simulation) queries of the current execution.
/// </summary>
public static class InfluxAsyncQueryOptions
{
    private static readonly AsyncLocal<long?> simulationId = new AsyncLocal<long?>();

    /// <summary>
    /// Gets or sets the id of the simulation the current execution runs in, or null outside a simulation.
    /// </summary>
    public static long? SimulationId
    {
        get => simulationId.Value;
        set => simulationId.Value = value;
    }
}

/// <summary>
/// The environment of the platform: data folders and parallelism.
/// </summary>
public static class InfluxEnvironment
{
    private static string dataDirectory = Path.Combine(Path.GetTempPath(), "Influx", "Data");
    private static string netShareDataDirectory;

    /// <summary>
    /// Gets or sets the local data folder.
    /// </summary>
    public static string DataDirectory
    {
        get => dataDirectory;
        set => dataDirectory = value;
    }

    /// <summary>
    /// Gets or sets the shared data folder; it is the local data folder when not set.
    /// </summary>
    public static string NetShareDataDirectory
    {
        get => netShareDataDirectory ?? dataDirectory;
        set => netShareDataDirectory = value;
    }

    /// <summary>
    /// Gets the parallel options of a simulation: its degree of parallelism, or the processor count outside a simulation.
    /// </summary>
    public static ParallelOptions GetParallelOptions(InfluxSimulation simulation)
    {
        var maxDegreeOfParallelism = simulation != null && simulation.MaxDegreeOfParallelism > 0
            ? simulation.MaxDegreeOfParallelism
            : Environment.ProcessorCount;
        return new ParallelOptions { MaxDegreeOfParallelism = maxDegreeOfParallelism };
    }
}

/// <summary>
/// A simulation executions run in.
/// </summary>
public class InfluxSimulation
{
    /// <summary>
    /// Gets or sets the maximum number of parallel operations of the simulation (0: no limit given).
    /// </summary>
    public int MaxDegreeOfParallelism { get; set; }
}

/// <summary>
/// A period between two times.
/// </summary>
public class InfluxPeriodInterval
{
    /// <summary>
    /// Initializes a new instance of the <see cref="InfluxPeriodInterval"/> class.
    /// </summary>
    public InfluxPeriodInterval(DateTime start, DateTime end)
    {
        Start = start;
        End = end;
    }

    /// <summary>
    /// Gets the start of the period.
    /// </summary>
    public DateTime Start { get; }

    /// <summary>
    /// Gets the end of the period.
    /// </summary>
    public DateTime End { get; }
}

/// <summary>
/// One execution (run) of a model.
/// </summary>
public class ModelExecution
{
    /// <summary>
    /// Gets or sets the id of the execution.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the name of the execution.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the executed model.
    /// </summary>
    public FendaVia.Influx.Entities.Model Model { get; set; }

    /// <summary>
    /// Gets or sets the version of the model when it was executed.
    /// </summary>
    public string ModelVersion { get; set; }

    /// <summary>
    /// Gets or sets the time of forecast of the execution.
    /// </summary>
    public DateTime ForecastTime { get; set; }

    /// <summary>
    /// Gets or sets the period simulated before the time of forecast.
    /// </summary>
    public TimeSpan Hindcast { get; set; }

    /// <summary>
    /// Gets or sets the period simulated after the time of forecast.
    /// </summary>
    public TimeSpan Forecast { get; set; }

    /// <summary>
    /// Gets or sets the id of the execution this one started from, if any.
    /// </summary>
    public int? PreviousRunId { get; set; }

    /// <summary>
    /// Gets or sets the machine the execution ran on.
    /// </summary>
    public string ExecutionMachine { get; set; }

    /// <summary>
    /// Gets or sets the errors of the execution.
    /// </summary>
    public string Errors { get; set; }

    /// <summary>
    /// Gets or sets the time the execution ended, or null while it runs.
    /// </summary>
    public DateTime? ExecutionEndTime { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the execution ended with success.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets or sets the folder of the execution files.
    /// </summary>
    public virtual string RunDirectory { get; set; }

    /// <summary>
    /// Gets a value indicating whether the execution keeps its files.
    /// </summary>
    public virtual bool UseFileStorage => false;

    /// <summary>
    /// Gets a value indicating whether the execution files can be read by every user.
    /// </summary>
    public virtual bool PublicAccess => false;

    /// <summary>
    /// Marks the execution as ended.
    /// </summary>
    public void ExecutionEnd(bool success)
    {
        Success = success;
        ExecutionEndTime = DateTime.UtcNow;
    }
}

/// <summary>
/// One execution (run) of a model of type <typeparamref name="TModel"/>.
/// </summary>
public class ModelExecution<TModel> : ModelExecution
    where TModel : FendaVia.Influx.Entities.Model
{
    /// <summary>
    /// Gets or sets the executed model.
    /// </summary>
    public new TModel Model
    {
        get => (TModel)base.Model;
        set => base.Model = value;
    }
}

/// <summary>
/// Selects the executions of a model whose time of forecast is in a period.
/// </summary>
public class ModelExecutionCriteria
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ModelExecutionCriteria"/> class.
    /// </summary>
    /// <param name="model">The executed model.</param>
    /// <param name="startTime">The first time of forecast.</param>
    /// <param name="endTime">The last time of forecast.</param>
    /// <param name="isCompleted">Whether only the executions that ended with success are selected.</param>
    public ModelExecutionCriteria(FendaVia.Influx.Entities.Model model, DateTime startTime, DateTime endTime, bool isCompleted)
    {
        Model = model;
        StartTime = startTime;
        EndTime = endTime;
        IsCompleted = isCompleted;
    }

    /// <summary>
    /// Gets the executed model.
    /// </summary>
    public FendaVia.Influx.Entities.Model Model { get; }

    /// <summary>
    /// Gets the first time of forecast.
    /// </summary>
    public DateTime StartTime { get; }

    /// <summary>
    /// Gets the last time of forecast.
    /// </summary>
    public DateTime EndTime { get; }

    /// <summary>
    /// Gets a value indicating whether only the executions that ended with success are selected.
    /// </summary>
    public bool IsCompleted { get; }

    /// <summary>
    /// Gets a value indicating whether an execution matches the criteria.
    /// </summary>
    public bool IsMatch(ModelExecution execution)
    {
        return execution != null
            && (Model == null || execution.Model?.Id == Model.Id)
            && execution.ForecastTime >= StartTime
            && execution.ForecastTime <= EndTime
            && (!IsCompleted || (execution.ExecutionEndTime.HasValue && execution.Success));
    }
}

/// <summary>
/// An area rain boundaries take their rain from; its catchments are its descendants.
/// </summary>
public class RainArea : InfluxEntity
{
}

/// <summary>
/// Maps a catchment of the model to an area whose catchment entity gives the rain.
/// </summary>
public class RainBoundaryConfigurationAreaMapping : InfluxEntity
{
    /// <summary>
    /// Gets or sets the id of the catchment in the model.
    /// </summary>
    public string CatchmentId { get; set; }

    /// <summary>
    /// Gets or sets the name of the catchment entity of the area.
    /// </summary>
    public string EntityAreaName { get; set; }
}

/// <summary>
/// Runs the executions of models and connectors.
/// </summary>
public static class TaskExecutionHelper
{
    /// <summary>
    /// Executes a model: invokes the action with the context, then saves into the fault series of the model whether it
    /// failed at the current time; an exception of the action is thrown again.
    /// </summary>
    public static void ExecuteModelAndSaveExecutionAndFaultTimeSeries(FendaVia.Influx.Entities.Model model, IInfluxTaskExecutionContext context, Action<IInfluxTaskExecutionContext> action)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(action);
        context.CancellationToken.ThrowIfCancellationRequested();
        var isFaulty = true;
        try
        {
            action(context);
            isFaulty = false;
        }
        finally
        {
            model.SaveModelFaultTimeSeries(context.CurrentTime, isFaulty, context.ComputeDispatcherFactory);
        }
    }

    /// <summary>
    /// Executes a connector: invokes the action with the context.
    /// </summary>
    public static void ExecuteConnectorAndSaveExecutionAndFaultTimeSeries(DataConnector connector, IInfluxTaskExecutionContext context, Action<IInfluxTaskExecutionContext> action)
    {
        ArgumentNullException.ThrowIfNull(connector);
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(action);
        context.CancellationToken.ThrowIfCancellationRequested();
        action(context);
    }
}

/// <summary>
/// The progress of a task and of its sub-tasks.
/// </summary>
public class TaskProgress
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TaskProgress"/> class.
    /// </summary>
    public TaskProgress(string name, double weight = 1)
    {
        Name = name;
        Weight = weight;
    }

    /// <summary>
    /// Gets the name of the task.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the weight of the task in its parent.
    /// </summary>
    public double Weight { get; }

    /// <summary>
    /// Gets the last reported progress.
    /// </summary>
    public double Progress { get; private set; }

    /// <summary>
    /// Gets the reported messages and operations, in order.
    /// </summary>
    public IList<string> Messages { get; } = new List<string>();

    /// <summary>
    /// Gets a value indicating whether the task has ended.
    /// </summary>
    public bool IsEnded { get; private set; }

    /// <summary>
    /// Gets the sub-tasks.
    /// </summary>
    public IList<TaskProgress> SubTasks { get; } = new List<TaskProgress>();

    /// <summary>
    /// Creates a sub-task.
    /// </summary>
    public TaskProgress CreateSubTask(string name, double weight = 1)
    {
        var subTask = new TaskProgress(name, weight);
        lock (SubTasks)
        {
            SubTasks.Add(subTask);
        }

        return subTask;
    }

    /// <summary>
    /// Reports the progress of the task, with an optional message.
    /// </summary>
    public void ReportProgress(double progress, string message = null)
    {
        Progress = progress;
        if (message != null)
        {
            AddMessage(message);
        }
    }

    /// <summary>
    /// Reports the operation the task is doing.
    /// </summary>
    public void ReportOperation(string operation)
    {
        AddMessage(operation);
    }

    /// <summary>
    /// Reports the end of the task.
    /// </summary>
    public void ReportEnd()
    {
        IsEnded = true;
    }

    private void AddMessage(string message)
    {
        lock (Messages)
        {
            Messages.Add(message);
        }
    }
}
