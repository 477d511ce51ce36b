// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.Execution.TasksManagement.
using System.Diagnostics;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Model;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Model.Hydraulic.Execution;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Influx.Execution.TasksManagement;

/// <summary>
/// What the reading of the results of a run uses.
/// </summary>
public class HydraulicModelResultReadingContext
{
    /// <summary>
    /// Gets or sets the times of the run.
    /// </summary>
    public HydraulicModelRunStartInfo StartInfo { get; set; }

    /// <summary>
    /// Gets or sets the run configuration.
    /// </summary>
    public RunConfiguration RunConfiguration { get; set; }

    /// <summary>
    /// Gets or sets the folder of the run.
    /// </summary>
    public string RunDirectory { get; set; }

    /// <summary>
    /// Gets or sets the progress of the reading.
    /// </summary>
    public TaskProgress Progress { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a result type is read only when the model has its series.
    /// </summary>
    public bool AreModelSeriesCheckMandatoryForReading { get; set; }
}

/// <summary>
/// The task that runs a hydraulic model with a run configuration through the run service of the model type.
/// </summary>
public class HydraulicModelTask : ITaskWithRunConfiguration, IOfflineSimulationTask
{
    /// <summary>
    /// The run configuration of the task.
    /// </summary>
    protected readonly RunConfiguration runConfiguration;

    /// <summary>
    /// Initializes a new instance of the <see cref="HydraulicModelTask"/> class.
    /// </summary>
    public HydraulicModelTask(RunConfiguration runConfiguration)
    {
        ArgumentNullException.ThrowIfNull(runConfiguration);
        this.runConfiguration = runConfiguration;
    }

    /// <summary>
    /// Executes one run of the model at the time of the context.
    /// </summary>
    public virtual void Execute(IInfluxTaskExecutionContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        var startInfo = GetRunService().CreateRunStartInfo(context, runConfiguration);
        TaskExecutionHelper.ExecuteModelAndSaveExecutionAndFaultTimeSeries(runConfiguration.Model, context, _ => ExecuteRun(context, startInfo, null));
    }

    /// <inheritdoc />
    public virtual void ExecuteOffline(IOfflineSimulationExecutionContext context)
    {
        Execute(context);
    }

    /// <summary>
    /// Gets the run service registered for the type of the model.
    /// </summary>
    protected IHydraulicModelRunService GetRunService()
    {
        var model = runConfiguration.Model ?? throw new InvalidOperationException($"The run configuration {runConfiguration.Name} has no model.");
        var factory = model.ServiceProvider?.GetService<IHydraulicModelRunServiceFactory>()
            ?? throw new InvalidOperationException("No hydraulic model run service factory is available.");
        return factory.GetRunService(model.GetType())
            ?? throw new InvalidOperationException($"No run service is registered for the models of type {model.GetType().Name}.");
    }

    /// <summary>
    /// Runs the model once: the run service creates the execution, sets up the inputs, executes the engine and reads
    /// the results, which are saved into the series of the model. The execution is saved as ended, with or without
    /// success.
    /// </summary>
    protected void ExecuteRun(IInfluxTaskExecutionContext context, HydraulicModelRunStartInfo startInfo, IHotstartService hotstartService)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(startInfo);

        var runService = GetRunService();
        var model = runConfiguration.Model;
        var progress = context.Progress.CreateSubTask(runConfiguration.Name ?? string.Empty);
        var previousRun = hotstartService?.GetPreviousRun(context, startInfo, runConfiguration);

        var modelExecution = runService.Initialize(new HydraulicModelInitializationContext
        {
            TaskExecutionContext = context,
            RunConfiguration = runConfiguration,
            RunStartInfo = startInfo,
            PreviousRun = previousRun,
        }) ?? throw new InvalidOperationException($"The run service created no execution for {runConfiguration.Name}.");
        startInfo.RunDirectory = modelExecution.RunDirectory;

        var success = false;
        try
        {
            var stopwatch = Stopwatch.StartNew();
            runService.SetUpInputs(new HydraulicModelSetUpContext
            {
                TaskExecutionContext = context,
                RunConfiguration = runConfiguration,
                RunStartInfo = startInfo,
                PreviousRun = previousRun,
                ModelExecution = modelExecution,
                ControlRules = GetControlRules(context, startInfo),
                CancellationToken = context.CancellationToken,
            });
            SaveDuration(model.PerformanceSetupInputsTimeSeries, startInfo, stopwatch);

            runService.Execute(
                new HydraulicModelRunContext
                {
                    TaskExecutionContext = context,
                    RunConfiguration = runConfiguration,
                    RunDirectory = modelExecution.RunDirectory,
                    Progress = progress.CreateSubTask(nameof(IHydraulicModelRunService.Execute)),
                },
                modelExecution);
            SaveDuration(model.PerformanceExecuteModelTimeSeries, startInfo, stopwatch);

            var readingContext = PrepareReadingContext(context, startInfo, runConfiguration, modelExecution.RunDirectory, progress);
            var query = new HydraulicReadResultQuery
            {
                Model = model,
                RunDirectory = modelExecution.RunDirectory,
                StartTime = startInfo.StartTime,
                EndTime = startInfo.EndTime,
                Elements = GetQueriedElements(model, readingContext).Concat(runService.GetExtraQueriedElement(model) ?? Enumerable.Empty<HydraulicReadResultElement>()).ToList(),
            };

            var results = runService.ReadResults(runConfiguration, query)?.ToList() ?? new List<HydraulicModelElementResults>();
            SaveDuration(model.PerformanceReadResultsTimeSeries, startInfo, stopwatch);
            context.CancellationToken.ThrowIfCancellationRequested();

            SaveResults(model, startInfo, results);
            SaveDuration(model.PerformanceSaveResultsTimeSeries, startInfo, stopwatch);
            success = true;
        }
        catch (Exception exception)
        {
            modelExecution.Errors = exception.ToString();
            throw;
        }
        finally
        {
            modelExecution.ExecutionEnd(success);
            context.ModelExecutionRepository.Save(modelExecution);
            progress.ReportEnd();
        }
    }

    /// <summary>
    /// Prepares what the reading of the results uses.
    /// </summary>
    protected virtual HydraulicModelResultReadingContext PrepareReadingContext(IInfluxTaskExecutionContext context, HydraulicModelRunStartInfo startInfo, RunConfiguration runConfiguration, string runDirectory, TaskProgress progress)
    {
        return new HydraulicModelResultReadingContext
        {
            StartInfo = startInfo,
            RunConfiguration = runConfiguration,
            RunDirectory = runDirectory,
            Progress = progress,
        };
    }

    /// <summary>
    /// Converts the control rule entities of the run configuration (the children of its control rule groups) into the
    /// rules given to the engine: each valid sample of a rule's forcing series gives a rule from its time (or the start
    /// of the run) to the next sample (or the end of the run). A pump rule sets the pump setting; otherwise the forcing
    /// rule decides: flow or water level regulation (PID), absolute position, or opening percentage (divided by 100).
    /// </summary>
    private IList<ControlRuleBase> GetControlRules(IInfluxTaskExecutionContext context, HydraulicModelRunStartInfo startInfo)
    {
        var controlRules = new List<ControlRuleBase>();
        var entities = runConfiguration.ControlRuleGroups.SelectMany(group => context.EntityStore.GetChildren<ModelControlRuleBase>(group));
        foreach (var entity in entities.Where(e => e.ForcingRule?.TimeSeries != null))
        {
            var samples = entity.ForcingRule.TimeSeries.GetBestDataSamples(startInfo.StartTime, startInfo.EndTime, true).Where(s => s.IsValidAndNotMissing()).ToList();
            for (var i = 0; i < samples.Count; i++)
            {
                var start = samples[i].Time < startInfo.StartTime ? startInfo.StartTime : samples[i].Time;
                var end = i + 1 < samples.Count ? samples[i + 1].Time : startInfo.EndTime;
                if (end <= start)
                {
                    continue;
                }

                var controlRule = CreateControlRule(entity, new InfluxPeriodInterval(start, end), samples[i].Value);
                controlRule.RuleEntityType = entity.GetType();
                controlRule.InfluxEntityRuleName = entity.Name;
                controlRules.Add(controlRule);
            }
        }

        return controlRules;
    }

    private static ControlRuleBase CreateControlRule(ModelControlRuleBase entity, InfluxPeriodInterval interval, double value)
    {
        if (entity is ModelPumpControlRule)
        {
            return new PumpStateControlRule { LinkId = entity.LinkToRegulate, StartTime = interval.Start, EndTime = interval.End, Value = value };
        }

        return entity.ForcingRule switch
        {
            FlowRegulationForcingRule flow => new FlowControlRule { LinkId = entity.LinkToRegulate, ModelLinkToRegulate = entity.LinkToRegulate, Pid = flow.Pid, StartTime = interval.Start, EndTime = interval.End, Value = value },
            WaterLevelRegulationForcingRule level => new WaterLevelControlRule { LinkId = entity.LinkToRegulate, NodeId = entity.NodeId, Pid = level.Pid, StartTime = interval.Start, EndTime = interval.End, Value = value },
            OpeningPercentageForcingRule => new GatePositionControlRule(entity.LinkToRegulate, interval, 0, value / 100, PositionForcingRuleType.Standard),
            _ => new GatePositionControlRule(entity.LinkToRegulate, interval, 0, value, PositionForcingRuleType.Timeseries),
        };
    }

    private static IEnumerable<HydraulicReadResultElement> GetQueriedElements(HydraulicModel model, HydraulicModelResultReadingContext readingContext)
    {
        var structure = model.ModelStructure;
        if (structure == null)
        {
            yield break;
        }

        var nodes = structure.GetAllNodes().Cast<NetworkElement>().ToList();
        var links = structure.GetAllLinks().Cast<NetworkElement>().ToList();
        var catchments = structure.GetAllCatchments().Cast<NetworkElement>().ToList();
        var mandatory = readingContext.AreModelSeriesCheckMandatoryForReading;

        if (!mandatory || model.FlowTimeSeries != null)
        {
            yield return new HydraulicReadResultElement { Type = HydraulicModelResultType.InflowHydrograph, Links = links, Catchments = catchments };
        }

        if (!mandatory || model.LevelTimeSeries != null)
        {
            yield return new HydraulicReadResultElement { Type = HydraulicModelResultType.GroundwaterWaterDepth, Nodes = nodes };
        }

        if (!mandatory || model.SpeedTimeSeries != null)
        {
            yield return new HydraulicReadResultElement { Type = HydraulicModelResultType.FlowSpeed, Links = links };
        }

        if (!mandatory || model.VolumeTimeSeries != null)
        {
            yield return new HydraulicReadResultElement { Type = HydraulicModelResultType.GroundwaterVolume, Links = links, Nodes = nodes };
        }
    }

    private static void SaveDuration(ScalarTimeSeries timeSeries, HydraulicModelRunStartInfo startInfo, Stopwatch stopwatch)
    {
        var seconds = stopwatch.Elapsed.TotalSeconds;
        stopwatch.Restart();
        timeSeries?.SaveDataSamplesAsync(new[] { InfluxDataSampleHelper.CreateRaw(startInfo.TimeOfForecast, seconds) }).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Saves each result into the model series of its type, under the id of its element: the values up to the time of
    /// forecast as observed samples, the later ones as samples of the forecast made at the time of forecast.
    /// </summary>
    private static void SaveResults(HydraulicModel model, HydraulicModelRunStartInfo startInfo, IReadOnlyCollection<HydraulicModelElementResults> results)
    {
        foreach (var result in results)
        {
            var tableSeries = result.Type switch
            {
                HydraulicModelResultType.InflowHydrograph => model.FlowTimeSeries,
                HydraulicModelResultType.GroundwaterWaterDepth => model.LevelTimeSeries,
                HydraulicModelResultType.FlowSpeed => model.SpeedTimeSeries,
                HydraulicModelResultType.GroundwaterVolume => model.VolumeTimeSeries,
                _ => null,
            };
            if (tableSeries == null || string.IsNullOrEmpty(result.ExternalId))
            {
                continue;
            }

            var series = tableSeries.GetKeyTimeSeries(result.ExternalId);
            var samples = result.Values.Select(v => InfluxDataSampleHelper.CreateRaw(v.Time, v.Value)).ToList();
            var observedSamples = samples.Where(s => s.Time <= startInfo.TimeOfForecast).ToArray();
            var forecastSamples = samples.Where(s => s.Time > startInfo.TimeOfForecast).ToArray();
            if (observedSamples.Length > 0)
            {
                series.SaveDataSamplesAsync(observedSamples).GetAwaiter().GetResult();
            }

            if (forecastSamples.Length > 0)
            {
                series.SaveForecastDataSamplesAsync(new ForecastDataSamples<double>(new Forecast(startInfo.TimeOfForecast), forecastSamples)).GetAwaiter().GetResult();
            }
        }
    }
}

/// <summary>
/// Parameters given by a user to a manual run of a task.
/// </summary>
public class TaskUserParameters
{
}
