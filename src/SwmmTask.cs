/*
 * Runs a SWMM model as a chained pair of executions: a hindcast ending at the offset forecast
 * time, then a forecast that hot starts from it. Online runs enter through Execute and
 * ExecuteTask, and offline ones through ExecuteOffline. Both derive time windows and call Run,
 * which records each pass in the execution repository. A hindcast is recognised there by a
 * Forecast span of zero or less, which FindPreviousRun and GetCorrectedStartTime use to continue
 * from the latest same-version hindcast.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Core.Common.TypeConverters;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Influx.Entities;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Execution;
using FendaVia.Influx.Swmm.Project;
using System.ComponentModel.DataAnnotations;

namespace FendaVia.Influx.Swmm
{
    public class SwmmTask<TModel> where TModel : Influx.Entities.Model, ISwmmModel
    {
        private readonly TModel model;
        private readonly IModelExecutionRepository modelExecutionRepository;
        /// <summary>
        /// Each task instance has its own trace source, used for run selection messages and run
        /// errors.
        /// </summary>
        private readonly TraceSource traceSource = Consts.CreateTraceSource();

        /// <summary>
        /// The injected repository is used only by GetUserRunDefaultOptions; every other method
        /// reads the repository from the execution context.
        /// </summary>
        public SwmmTask(TModel model, IModelExecutionRepository modelExecutionRepository)
        {
            this.model = model;
            this.modelExecutionRepository = modelExecutionRepository;
        }

        public void Execute(IInfluxTaskExecutionContext context)
        {
            TaskExecutionHelper.ExecuteModelAndSaveExecutionAndFaultTimeSeries(model, context, c => ExecuteTask(context));
        }

        public void ExecuteTask(IInfluxTaskExecutionContext context)
        {            
            // On startup, the task stops when the repository already holds a hindcast for the
            // window starting and ending at the current time, so that pair is not run twice.
            if (context.IsStartupTask)
            {
                var refModelExecution = context.ModelExecutionRepository.GetModelExecution<SwmmModelExecution<TModel>>(
                      new ModelExecutionCriteria(model,
                      context.CurrentTime, context.CurrentTime, true)
                      ).Where(m => m is not null && m.Forecast <= TimeSpan.Zero);

                if (refModelExecution.Count() > 0)
                    return;
            }


            CleanupHistory(context);

            // The as cast gives null for other parameter types, which makes ExecuteTimeStep take
            // its times from the scheduler.
            ExecuteTimeStep(context, context.Parameters as SwmmRunUserParameters, true);
        }

        public void ExecuteOffline(IOfflineSimulationExecutionContext context)
        {
            // In single-step mode the offline context fixes the window. The hindcast covers
            // Initialization before StartTime, and the forecast runs from StartTime to EndTime,
            // both stamped with StartTime.
            if (context.SingleStepMode)
            {
                // User needs to run previous run as hindcast
                var hindCastTask = context.Progress.CreateSubTask(SwmmResources.HindcastRun, 3);
                var forecastTask = context.Progress.CreateSubTask(SwmmResources.ForecastRun, 7);

                    var initStartTime = context.StartTime - model.Initialization;
                // Only a startup step runs a fresh hindcast, without a hot start. Later steps
                // reuse the latest hindcast found around StartTime.
                var hindCastRun =
                    context.IsStartupTask ? Run(context, hindCastTask, initStartTime , context.StartTime, context.StartTime, SwmmResources.Hindcast) :
                     FindPreviousRun(context.StartTime, context);

                if (hindCastRun is not null && hindCastRun.Success)
                {
                    if (context.CancellationToken.IsCancellationRequested == false)
                    {
                        Run(context, forecastTask, context.StartTime, context.EndTime, context.StartTime, SwmmResources.Forecast, hindCastRun);
                    }
                }
            }
            else
            {
                ExecuteTimeStep(context, null, false);
            }
        }

        /// <summary>
        /// Example without user parameters: with forecast time 10:00, HindCastOffset 30 minutes and
        /// Forecast 2 hours, the hindcast ends at 09:30 with forecast time 09:30, so its Forecast
        /// span is zero. The forecast then runs from 09:30 to 12:00 with forecast time 10:00.
        /// </summary>
        private void ExecuteTimeStep(IInfluxTaskExecutionContext context, SwmmRunUserParameters? userRunParameters, bool isOnLine)
        {
            bool coldStart = false;
            TimeSeriesTrackerChangeSet? tracker = null;
            ITimeSeriesTrackerManager? manager = null;
            SwmmModelExecution<TModel>? previousRun = null;
            var hindCastTask = context.Progress.CreateSubTask(SwmmResources.HindcastRun, 3);
            var forecastTask = context.Progress.CreateSubTask(SwmmResources.ForecastRun, 7);

            var timeOfForecast = context.CurrentTime.RoundDate(model.InfluxScheduler.Period.TimeSpan);
            var correctedTimeOfForecast = timeOfForecast - model.HindCastOffset;
            var startTime = GetCorrectedStartTime(correctedTimeOfForecast, context);
            var endtime = correctedTimeOfForecast;

            // User parameters replace the scheduler times with a UTC time truncated to the second.
            // startTime already reflects the user hindcast length, because GetCorrectedStartTime
            // reads the same context parameters.
            if (userRunParameters is not null)
            {
                timeOfForecast = userRunParameters.TimeOfForecast;
                timeOfForecast = timeOfForecast.ToUniversalTime();
                correctedTimeOfForecast = timeOfForecast.Add(-model.HindCastOffset).TruncateMillisecond();
                endtime = correctedTimeOfForecast;
                coldStart = userRunParameters.ColdStart;
            }
            else if (isOnLine && model is SwmmHydrologicModel)
            {
                manager = context.ServiceProvider.GetService<ITimeSeriesTrackerManager>();
                tracker = manager.GetChanges(model.Id);
                if (tracker is not null && 0 < tracker.Changes.Count)
                {
                    var earliest = tracker.Changes.Min(e => e.StartTime);
                    startTime = startTime > earliest ? earliest : startTime;
                }
            }

            _ = correctedTimeOfForecast.IsLowerThanCurrentUtcTime();
            // Unless cold starting, the hindcast starts at the previous run's forecast time, but
            // only when its hot start file exists on disk. Without the file the start is kept, yet
            // previousRun is still passed on to Run.
            if (!coldStart)
            {
                //using the previous hindcast time as it may have shifted with the time series tracker
                previousRun = FindPreviousRun(startTime, context);
                if (previousRun is not null)
                {
                    if (File.Exists(previousRun.OutputHotStartFile))
                    {
                        //Start from previous hindcast Time if it can be located
                        startTime = previousRun.ForecastTime;
                        var msg = string.Format(CultureInfo.CurrentCulture, SwmmResources.SwmmTaskUsingPreviousHindcast,
                                model.Name, previousRun.ForecastTime);
                        traceSource.TraceInformation(msg);
                    }
                    else
                    {
                        var msg = string.Format(CultureInfo.CurrentCulture, SwmmResources.SwmmTaskNoFileInPreviousRun,
                                model.Name);
                        traceSource.TraceInformation(msg);
                    }
                }
                else
                {
                    var msg = string.Format(CultureInfo.CurrentCulture, SwmmResources.SwmmTaskNoPreviousRunFound, model.Name);
                    traceSource.TraceInformation(msg);
                    hindCastTask.ReportOperation(msg);
                }
            }

            var hindCast = Run(context, hindCastTask, startTime, endtime, correctedTimeOfForecast, SwmmResources.Hindcast, previousRun);
            // Run rethrows on failure, so tracker changes are committed only after a hindcast that
            // completed without an exception.
            if (tracker is not null)
            {
                manager!.CommitChangeSet(tracker);
            }

            // The forecast continues from the hindcast end, stamped with the unshifted forecast
            // time. Its length is the user's ForecastMinutes or the model's Forecast.
            if (hindCast is not null && hindCast.Success)
            {
                if (context.CancellationToken.IsCancellationRequested == false)
                {
                    correctedTimeOfForecast = correctedTimeOfForecast.Add(model.HindCastOffset);
                    startTime = endtime;
                    if (userRunParameters is not null)
                    {
                        endtime = correctedTimeOfForecast.AddMinutes(userRunParameters.ForecastMinutes);
                    }
                    else
                    {
                        endtime = correctedTimeOfForecast.Add(model.Forecast);
                    }
                    Run(context, forecastTask, startTime, endtime, correctedTimeOfForecast, SwmmResources.Forecast, hindCast);
                }
            }
        }

        /// <summary>
        /// Proposes user run defaults from the model settings. If the repository returns any
        /// execution from the last ten days, the hindcast reaches back to that execution's forecast
        /// time. For example, 10:00 against 09:12:30 gives ceiling(47.5) = 48 minutes. Otherwise a
        /// cold start is proposed. The hindcast length found also becomes the minimum.
        /// </summary>
        public TaskUserParameters GetUserRunDefaultOptions()
        {
            var currentTime = DateTime.UtcNow.RoundDate(model.InfluxScheduler.Period.TimeSpan);
            var options = new SwmmRunUserParameters
                  {
                      TimeOfForecast = currentTime,
                      HindcastMinutes = (int)model.Initialization.TotalMinutes,
                      ForecastMinutes = (int)model.Forecast.TotalMinutes,
                      ColdStart = false
                  };

            var criteria = new ModelExecutionCriteria(model,
                currentTime.AddDays(-10),
                currentTime.AddSeconds(-1),
                true);

            var previousRun =
            modelExecutionRepository.GetModelExecution<SwmmModelExecution<TModel>>(criteria)
                .LastOrDefault();

            if (previousRun is not null)
            {
                options.HindcastMinutes = Convert.ToInt32(Math.Ceiling((options.TimeOfForecast - previousRun.ForecastTime).TotalMinutes));
            }
            else
            {
                options.ColdStart = true;
            }
            options.MinimalHindcastMinutes = options.HindcastMinutes;

            return options;
        }

        /// <summary>
        /// Saves the execution before running, so the record exists while the run works in its
        /// RunDirectory, then saves it again in finally with its end state. Hindcast and Forecast
        /// are the spans before and after forecastTime. A failure stores and traces the exception
        /// text and rethrows, so only successful runs return. The fault time series is written
        /// either way, with a flag that is true on failure.
        /// </summary>
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Class design avoids external exceptions being thrown on scenario execution.")]
        internal SwmmModelExecution<TModel> Run(IInfluxTaskExecutionContext context,
            TaskProgress task, DateTime startTime,
            DateTime endTime, DateTime forecastTime, string name, SwmmModelExecution<TModel>? previousRun = null)
        {
            var run = new SwmmRun(model, startTime, endTime, forecastTime);
            if (previousRun is not null)
            {
                run.HotStartFile = previousRun.OutputHotStartFile;
                run.PreviousRunId = previousRun.Id;
            }

            var modelExecution = context.ModelExecutionRepository.CreateNewModelExecution<SwmmModelExecution<TModel>>(model, name, forecastTime);
            modelExecution.Hindcast = run.ForecastTime - run.StartTime;
            modelExecution.Forecast = run.EndTime - run.ForecastTime;
            if (previousRun is not null)
            {
                modelExecution.PreviousRunId = run.PreviousRunId;
            }

            context.ModelExecutionRepository.Save(modelExecution);

            bool success = false;
            try
            {
                run.Execute(context, task, modelExecution.RunDirectory);
                success = true;
            }
            catch(Exception e)
            {
                modelExecution.Errors = e.ToString();
                traceSource.TraceError(e.ToString());
                throw;
            }
            finally
            {
                task.ReportEnd();
                modelExecution.ExecutionEnd(success);
                model.SaveModelFaultTimeSeries(forecastTime, !success, context.ComputeDispatcherFactory);
                context.ModelExecutionRepository.Save(modelExecution);
            }
            return modelExecution;
        }

        /// <summary>
        /// With user parameters, the start is the UTC forecast time minus HindCastOffset and the
        /// hindcast minutes, without truncation. Otherwise it is Initialization before
        /// timeOfForecast, moved to the forecast time of the highest-Id same-version hindcast in
        /// that window. For example, 09:30 with 6 hours searches 03:30 to 09:29:59, and a hindcast
        /// stamped 09:15 makes the start 09:15.
        /// </summary>
        internal DateTime GetCorrectedStartTime(DateTime timeOfForecast,
            IInfluxTaskExecutionContext context)
        {
            var initStartTime = timeOfForecast - model.Initialization;
            var startTime = initStartTime;

            if (context.Parameters is SwmmRunUserParameters userRunParameters)
            {
                timeOfForecast = userRunParameters.TimeOfForecast;
                timeOfForecast = timeOfForecast.ToUniversalTime();
                return timeOfForecast.Add(-model.HindCastOffset).AddMinutes(-userRunParameters.HindcastMinutes);
            }

            var currentRunCriteria = new ModelExecutionCriteria(model, initStartTime, timeOfForecast.AddSeconds(-1), true);
            var refModelExecution =
                context.ModelExecutionRepository.GetModelExecution<SwmmModelExecution<TModel>>(currentRunCriteria)
                .Where(m => m is not null && m.Forecast <= TimeSpan.Zero && m.ModelVersion == model.ModelVersion)
                .OrderBy(m => m.Id)
                .LastOrDefault();

            if (refModelExecution is not null)
            {
                startTime = refModelExecution.ForecastTime;
            }
            return startTime.TruncateMillisecond();
        }

        /// <summary>
        /// Searches one HindCastOffset back from start, for example 03:30 to 04:00 for a 30-minute
        /// offset. It takes the highest Id among same-version hindcasts, or null if there are none.
        /// </summary>
        internal SwmmModelExecution<TModel>? FindPreviousRun(DateTime start, IInfluxTaskExecutionContext context)
        {
            // look for a previous hindcast
            var criteria = new ModelExecutionCriteria(model, start.Add(-model.HindCastOffset), start,true);
            return context.ModelExecutionRepository.GetModelExecution<SwmmModelExecution<TModel>>(criteria)
                .Where(m => m is not null && m.Forecast <= TimeSpan.Zero && m.ModelVersion == model.ModelVersion)
                .OrderBy(m => m.Id)
                .LastOrDefault();
        }

        /// <summary>
        /// Passes the current time minus RunHistoryToKeep as the cutoff for this model's history.
        /// </summary>
        private void CleanupHistory(IInfluxTaskExecutionContext context)
        {
            context.ModelExecutionRepository.DeleteHistory<SwmmModelExecution<TModel>>(context.CurrentTime.Add(-model.RunHistoryToKeep), model);
        }
    }

    [ExcludeFromCodeCoverage]
    public static class SwmmTraceSourceProvider
    {
        public static TraceSource Create()
        {
            return typeof(SwmmTraceSourceProvider).Namespace.Create();
        }
    }
}
