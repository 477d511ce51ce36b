// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.OfflineSimulation.
using FendaVia.Influx.Execution;
using FendaVia.Influx.Model.Hydraulic;

namespace FendaVia.Influx.OfflineSimulation;

/// <summary>
/// What a task gets when it is executed in an offline simulation over a period.
/// </summary>
public interface IOfflineSimulationExecutionContext : IInfluxTaskExecutionContext
{
    /// <summary>
    /// Gets the start of the simulated period.
    /// </summary>
    DateTime StartTime { get; }

    /// <summary>
    /// Gets the end of the simulated period.
    /// </summary>
    DateTime EndTime { get; }

    /// <summary>
    /// Gets a value indicating whether the period is run in one step instead of the scheduled cycle.
    /// </summary>
    bool SingleStepMode { get; }
}

/// <summary>
/// An offline simulation execution context whose values are set by the caller.
/// </summary>
public class OfflineSimulationExecutionContext : InfluxTaskExecutionContext, IOfflineSimulationExecutionContext
{
    /// <inheritdoc />
    public DateTime StartTime { get; set; }

    /// <inheritdoc />
    public DateTime EndTime { get; set; }

    /// <inheritdoc />
    public bool SingleStepMode { get; set; }
}

/// <summary>
/// A task that can run in an offline simulation.
/// </summary>
public interface IOfflineSimulationTask
{
    /// <summary>
    /// Executes the task in an offline simulation.
    /// </summary>
    void ExecuteOffline(IOfflineSimulationExecutionContext context);
}

/// <summary>
/// A task that runs a model with a run configuration.
/// </summary>
public interface ITaskWithRunConfiguration
{
    /// <summary>
    /// Executes the task.
    /// </summary>
    void Execute(IInfluxTaskExecutionContext context);
}

/// <summary>
/// A level series given to an outfall node by a level boundary configuration.
/// </summary>
public class LevelBoundaryConfigurationTimeSeries : HydraulicModelMixedInput
{
    /// <summary>
    /// Gets or sets the id of the node in the model.
    /// </summary>
    public string NodeId { get; set; }
}

/// <summary>
/// A flow series given to nodes by a flow boundary configuration.
/// </summary>
public class FlowBoundaryConfigurationTimeSeries : HydraulicModelMixedInput
{
    /// <summary>
    /// Gets or sets the ids of the nodes in the model, separated by commas.
    /// </summary>
    public string NodeId { get; set; }
}
