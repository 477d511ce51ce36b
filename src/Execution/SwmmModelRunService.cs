/*
 * Prepares, runs and reads back a SWMM hydraulic model run for the generic hydraulic run
 * framework. Start info comes either from user parameters for a manual run or from the scheduled
 * run configuration. Initialize trims old history and saves a new execution record with its run
 * directory. SetUpInputs edits the model's inp content in memory and then writes Model.inp plus
 * extra files into that directory. Execute runs the executable there and stores its log, and
 * ReadResults parses and converts the output. The simulated window comes from
 * SwmmModelRunStartInfo and depends on run type and previous-run forecast time, so setup must fix
 * those before writing dates.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Model.Hydraulic.Execution;
using FendaVia.Influx.Scenario.Entities;
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Execution.HotStart;
using FendaVia.Influx.Swmm.Output;
using FendaVia.Influx.Swmm.Tasks;
using FendaVia.Influx.TimeSeries;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LocalizableString = FendaVia.Em2s.LocalizableString;

namespace FendaVia.Influx.Swmm.Execution
{
    /// <summary>
    /// SwmmModelRunService
    /// </summary>
    public class SwmmModelRunService : HydraulicModelRunService, ISwmmModelRunService
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        /// <summary>
        /// The hotstart output
        /// </summary>
        public const string HotstartOutput = "HOTSTART.HSF";

        /// <summary>
        /// The quality file name
        /// </summary>
        public const string QualityFileName = "Model.inp.qual";

        /// <summary>
        /// Name under which SetUpInputs writes the edited input file inside the execution's run
        /// directory.
        /// </summary>
        internal const string ModelFileName = "Model.inp";

        internal const string ReportFileName = "report.rpt";

        internal const string OutputFileName = "output.out";
        /// <summary>
        /// Converts the parsed output into framework result elements at the end of ReadResults.
        /// </summary>
        private readonly ISwmmResultConverterService resultConverter;
        /// <summary>
        /// Handed to every boundary-condition task through the shared BoundaryConditionContext.
        /// </summary>
        private readonly IExecutionEntityStore executionEntityStore;
        /// <summary>
        /// Shared by control-rule handling and boundary-condition tasks to write time series into
        /// the inp content or into external files.
        /// </summary>
        private readonly ISwmmTimeSeriesService swmmTimeSeriesService;
        /// <summary>
        /// Runs the model in Execute and checks the run directory afterwards.
        /// </summary>
        private readonly ISwmmHydraulicExecutable swmmExecutable;

        /// <summary>
        /// Initializes a new instance of the <see cref="SwmmModelRunService"/> class.
        /// </summary>
        /// <param name="swmmResultConverterService">The SWMM result converter service.</param>
        /// <param name="executionEntityStore">The execution entity store.</param>
        /// <param name="swmmTimeSeriesService">The swmm time series service.</param>
        /// <param name="swmmExecutable">The SWMM executable.</param>
        public SwmmModelRunService(
            ISwmmResultConverterService swmmResultConverterService,
            IExecutionEntityStore executionEntityStore,
            ISwmmTimeSeriesService swmmTimeSeriesService,
            ISwmmHydraulicExecutable swmmExecutable)
        {
            this.swmmExecutable = swmmExecutable;
            this.resultConverter = swmmResultConverterService;
            this.executionEntityStore = executionEntityStore;
            this.swmmTimeSeriesService = swmmTimeSeriesService;
        }

        /// <inheritdoc />
        public override HydraulicModelRunStartInfo CreateRunStartInfo(IInfluxTaskExecutionContext context, RunConfiguration runConfiguration)
        {
            ValidationHelper.IsNotNull(context);
            ValidationHelper.IsNotNull(runConfiguration);

            // Manual run: the user's time of forecast is forced to UTC, and the hindcast period
            // also serves as maximum initialization period. An observation run without a previous
            // run therefore starts at TimeOfForecast minus the hindcast.
            if (context.Parameters is SwmmModelRunUserParameters p)
            {
                return new SwmmModelRunStartInfo
                {
                    IsManualExecution = true,
                    ForceColdStart = p.ForceColdStart,
                    TimeOfForecast = p.TimeOfForecast.ToUniversalTime(),
                    Forecast = p.ForecastPeriod,
                    Hindcast = p.HindcastPeriod,
                    MaximumInitializationperiod = p.HindcastPeriod,
                };
            }

            // Scheduled run: time of forecast is the current time minus the scheduler period
            // offset, e.g. current time 12:05 with a 5-minute offset gives 12:00. The forecast
            // period is resolved for the current time.
            return new SwmmModelRunStartInfo
            {
                IsManualExecution = false,
                Hindcast = runConfiguration.Hindcast,
                Forecast = runConfiguration.Forecast.GetForecast(context.CurrentTime),
                TimeOfForecast = context.CurrentTime.Subtract(runConfiguration.InfluxScheduler.Period.Offset),
                MaximumInitializationperiod = runConfiguration.Initialization,
            };
        }

        /// <inheritdoc />
        public override string Execute(HydraulicModelRunContext context, ModelExecution modelExecution)
        {
            ValidationHelper.IsNotNull(context);
            ValidationHelper.IsNotNull(modelExecution);

            // Cancellation is checked before the executable starts, so a cancelled task never
            // launches a run.
            context.TaskExecutionContext.CancellationToken.ThrowIfCancellationRequested();
            var swmmExecutableContext = new SwmmExecutableContext(
                context.RunConfiguration,
                modelExecution.RunDirectory,
                context.Progress,
                context.TaskExecutionContext.CancellationToken);
            // The executable's returned text is stored as the model log and is also the method's
            // result. Both casts require the execution to be a
            // HydraulicModelExecution<HydraulicModel>.
            var output = this.swmmExecutable.Execute(swmmExecutableContext);
            ((HydraulicModelExecution<HydraulicModel>)modelExecution).SaveModelLog(output);
            ((HydraulicModelExecution<HydraulicModel>)modelExecution).SaveRunInformation();

            // Sub-task progress is cleared before the end is reported, so no sub-task stays open
            // after the run.
            context.Progress.SubTasks.Clear();
            context.Progress.ReportEnd();

            // The check runs only after the log and run information are saved, so a run rejected
            // here still keeps its log.
            this.swmmExecutable.CheckRunExecution(context.RunDirectory);
            context.TaskExecutionContext.CancellationToken.ThrowIfCancellationRequested();

            return output;
        }

        /// <inheritdoc />
        public override IEnumerable<HydraulicModelElementBoundariesInput> GetAdditonalLevelBoundariesConditionsInput(IInfluxTaskExecutionContext context, RunConfiguration runConfiguration, DateTime start, DateTime end, DateTime timeOfForecast, TimeSpan timeStep)
        {
            // SWMM adds no extra level boundary inputs; the framework always receives an empty
            // list.
            return new List<HydraulicModelElementBoundariesInput>();
        }

        /// <inheritdoc />
        public override IEnumerable<HydraulicReadResultElement> GetExtraQueriedElement(HydraulicModel model)
        {
            // No extra elements are queried for SWMM models.
            return new List<HydraulicReadResultElement>();
        }

        /// <inheritdoc />
        public override IEnumerable<TimeSeriesTimeValues<Em2s.TimeSeries.TableField>> GetExtraTimeSeriesTimeValues(
            IHydraulicResultConversionService resultConversionService,
            HydraulicModel model,
            ILookup<HydraulicModelResultType, HydraulicModelElementResults> values)
        {
            // No extra time series values are produced from SWMM results.
            return Enumerable.Empty<TimeSeriesTimeValues<Em2s.TimeSeries.TableField>>();
        }

        /// <inheritdoc />
        public override ModelExecution? GetLastRunSuccessfulExecution(IModelExecutionRepository modelExecutionRepository, HydraulicModelRunStartInfo startInfo, RunConfiguration runConfiguration, DateTime startTime, DateTime endTime)
        {
            ValidationHelper.IsNotNull(modelExecutionRepository);
            ValidationHelper.IsNotNull(startInfo);
            // The window must be non-empty or zero-length, with both bounds in UTC.
            ValidationHelper.IsGreaterOrEqualThan(endTime, startTime);
            ValidationHelper.IsUtcDateTime(startTime);
            ValidationHelper.IsUtcDateTime(endTime);

            // Only completed executions of this run configuration's model within the window are
            // fetched.
            var criteria = new ModelExecutionCriteria(runConfiguration.Model, startTime, endTime, isCompleted: true);

            var modelExecutions = modelExecutionRepository.GetModelExecution<SwmmHydraulicModelExecution>(criteria);

            // Only observation runs can seed a hotstart. The highest Id is taken as the latest,
            // and null is returned when none match.
            return modelExecutions
                .Where(m => m.RunType == SwmmRunType.Observation)
                .OrderBy(m => m.Id)
                .LastOrDefault();
        }

        /// <inheritdoc />
        public override HydraulicModelRunUserParameters GetUserRunDefaultOptions(RunConfiguration runConfiguration)
        {
            // The default time of forecast is the current UTC time, at second precision, rounded
            // to the scheduler period. The forecast length is resolved for that rounded time.
            var timeOfForecast = this.GetTimeOfForecast(DateTimeHelper.UtcNowInSeconds, runConfiguration);
            return new SwmmModelRunUserParameters
            {
                TimeOfForecast = timeOfForecast,
                HindcastPeriod = runConfiguration.Hindcast,
                ForecastPeriod = runConfiguration.Forecast.GetForecast(timeOfForecast),
            };
        }

        /// <inheritdoc />
        public override ModelExecution Initialize(HydraulicModelInitializationContext context)
        {
            ValidationHelper.IsNotNull(context);

            // A start info that is not SWMM-specific becomes null here, and CreateModelExecution
            // validates it.
            var startInfo = context.RunStartInfo as SwmmModelRunStartInfo;
            // History is trimmed before the new execution is created.
            this.CleanupHistory(context);
            return this.CreateModelExecution(context.TaskExecutionContext, startInfo, context.RunConfiguration, context.PreviousRun);
        }

        /// <inheritdoc />
        public override IEnumerable<HydraulicModelElementResults> ReadResults(RunConfiguration runConfiguration, HydraulicReadResultQuery query)
        {
            ValidationHelper.IsNotNull(runConfiguration);
            ValidationHelper.IsNotNull(query);

            // Null when the configuration is not SWMM-specific; hydraulic routing is then not
            // ignored.
            var parameters = runConfiguration as SwmmModelRunConfiguration;

            // Only SwmmModel queries can be read; any other model type raises ArgumentException.
            if (!(query.Model is SwmmModel swmmModel))
            {
                throw new ArgumentException("Unexpected model type found for query model.");
            }

            var swmmReadResultQuery = new SwmmReadResultQuery
            {
                RunDirectory = query.RunDirectory,
                StartTime = query.StartTime,
                EndTime = query.EndTime,
                IgnoreHydraulicRouting = parameters != null ? parameters.IgnoreHydraulicRoutage : false,
                Model = swmmModel,
                Elements = query.Elements
            };

            // The raw output in the run directory is parsed first and then converted with the
            // injected converter.
            var reader = new SwmmResultReaderService();
            var parseRunResult = reader.Read(swmmReadResultQuery);

            TraceSource.TraceInformation("Start results conversion");
            return this.resultConverter.ConvertRunResult(swmmReadResultQuery, parseRunResult);
        }

        /// <inheritdoc />
        public override void SetUpInputs(HydraulicModelSetUpContext context)
        {
            ValidationHelper.IsNotNull(context);

            // These conversions assume the context carries SWMM-specific execution, model,
            // configuration and start info objects.
            var swmmModelExecution = context.ModelExecution as SwmmHydraulicModelExecution;
            var swmmModel = context.RunConfiguration.Model as SwmmModel;
            var runConfiguration = context.RunConfiguration as SwmmModelRunConfiguration;
            var startInfo = context.RunStartInfo as SwmmModelRunStartInfo;
            var inpModelPath = Path.Combine(swmmModelExecution.RunDirectory, ModelFileName);
            // Empty means no hotstart is used, so the FILES section later gets only the SAVE
            // HOTSTART line.
            string hotstartFile = string.Empty;

            var inpFileService = new InpFileService();
            if (swmmModel.InpFileContent != null)
            {
                inpFileService.SetContent(swmmModel.InpFileContent);
            }

            // A hotstart is attempted only when a previous run is supplied, normally the one found
            // by GetLastRunSuccessfulExecution.
            if (context.PreviousRun != null)
            {
                var prevSwmmModelExecution = context.PreviousRun as SwmmHydraulicModelExecution;
                var hotstartService = new SwmmHotstartFileService();
                // The returned name is relative to the new run directory, as the Path.Combine
                // below shows. An empty or null result skips all hotstart handling.
                hotstartFile = hotstartService.SetupHotstart(swmmModelExecution, prevSwmmModelExecution, swmmModel.AdditionalHotstartFilesSuffixes);
                if (!string.IsNullOrEmpty(hotstartFile))
                {
                    // This must come before UpdateInitialConditions and
                    // HandleHotstartConfiguration because it moves StartTime for observation runs.
                    // Example: previous forecast 06:00, current forecast 12:00, 24h initialization
                    // gives a start at 06:00 instead of 12:00 the previous day.
                    startInfo.PreviousRunTimeOfForecast = prevSwmmModelExecution.ForecastTime;

                    // Flow units and element lists for the hotstart are read from the inp content
                    // loaded so far.
                    var hotStartContent = hotstartService.LoadHotstart(
                        this.PrepareHotstartUpdateContext(Path.Combine(swmmModelExecution.RunDirectory, hotstartFile), inpFileService));
                    hotstartService.UpdateInitialConditions(runConfiguration, startInfo.StartTime, hotStartContent);
                }
            }

            // Simulation dates and the FILES hotstart lines are written after the start time is
            // final.
            this.HandleHotstartConfiguration(runConfiguration, hotstartFile, startInfo, inpFileService);
            // The routing switch follows the run configuration on every run, whatever the model
            // file held.
            inpFileService.ReplaceOption("IGNORE_ROUTING", runConfiguration.IgnoreHydraulicRoutage ? "YES" : "NO");
            // The CONTROLS section is touched only when at least one control rule exists.
            if (context.ControlRules != null && context.ControlRules.Any())
            {
                this.HandleControlRules(context.ControlRules, startInfo, swmmModel.ModelStructure.GetAllLinks(), inpFileService, swmmModel.WriteTimeSeriesInExternalFiles);
            }

            // Boundary-condition tasks edit the same in-memory inp content, so they must run
            // before SaveFile.
            this.HandleBoundariesConditions(runConfiguration, swmmModelExecution, startInfo, context, inpFileService);
            this.HandleForceExportAllResults(swmmModel, inpFileService);
            // Nothing reaches disk until every edit above is done; the file is written once here.
            inpFileService.SaveFile(inpModelPath);

            // Additional model files are written beside Model.inp after it is saved.
            this.HandleAdditionalModelFiles(swmmModelExecution.RunDirectory, swmmModel);
        }

        private void HandleControlRules(
            IEnumerable<ControlRuleBase> controlRules,
            SwmmModelRunStartInfo startInfo,
            IReadOnlyCollection<Link> links,
            IInpFileService inpFileService,
            bool writeTimeSeriesInExternalFiles)
        {
            // Rules are grouped per link so each link's rules are converted together against the
            // link list.
            var controlRulesPerLink = controlRules.GroupBy(cr => cr.LinkId);

            var allControlRules = new List<string>();

            foreach (var initialControlRulesForLink in controlRulesPerLink)
            {
                // Conversion yields rule text lines plus the time series each rule needs.
                var controlRulesResult = SwmmControlRulesConverter.ConvertControlRulesToInpFormat(initialControlRulesForLink.ToList(), startInfo, links);
                allControlRules.AddRange(controlRulesResult.ControlRules);

                // Each file tuple pairs a time series name (Item1) with its data source (Item2).
                var timeSeriesToCreate = controlRulesResult.FilesToCreate.Select(file => new TimeSeriesLine
                {
                    Name = file.Item1,
                    LineDataSource = file.Item2,
                });

                // Each link's time series are written synchronously over the run window.
                // CancellationToken.None means this write does not observe task cancellation.
                this.swmmTimeSeriesService.WriteTimeSeriesDataAsync(inpFileService, timeSeriesToCreate, startInfo.RunDirectory, new SwmmTimeQueryOptions { Start = startInfo.StartTime, End = startInfo.EndTime }, writeTimeSeriesInExternalFiles, CancellationToken.None).ConfigureAwait(false).GetAwaiter().GetResult();
            }

            // All rules from every link are appended to CONTROLS in a single call after the loop.
            inpFileService.AddToSection("CONTROLS", allControlRules);
        }

        private HotstartUpdateContext PrepareHotstartUpdateContext(string hotstartFilePath, IInpFileService inpFileService)
        {
            // Missing or blank FLOW_UNITS falls back to CMS. Enum.Parse is case-sensitive and
            // throws ArgumentException on an unknown value.
            var flowUnitsOpt = inpFileService.GetOptionValue("FLOW_UNITS");
            var flowUnitType = FlowUnitType.CMS;
            if (!string.IsNullOrWhiteSpace(flowUnitsOpt))
            {
                flowUnitType = (FlowUnitType)Enum.Parse(typeof(FlowUnitType), flowUnitsOpt);
            }

            // The context gathers the hotstart path, a flow conversion and the inp lines of each
            // element section needed to map hotstart values onto model elements.
            return new HotstartUpdateContext
            {
                FlowUnitConversion = FlowUnitTypeConverter.GetConversion(flowUnitType),
                HotstartFilePath = hotstartFilePath,
                Subcatchments = inpFileService.GetLines("SUBCATCHMENT"),
                JunctionNodes = inpFileService.GetLines("JUNC"),
                OutfallNodes = inpFileService.GetLines("OUTFALL"),
                StorageNodes = inpFileService.GetLines("STORAGE"),
                DividerNodes = inpFileService.GetLines("DIVIDER"),
                ConduitLinks = inpFileService.GetLines("CONDUITS"),
                WeirLinks = inpFileService.GetLines("WEIR"),
                PumpLinks = inpFileService.GetLines("PUMPS"),
                OrificeLinks = inpFileService.GetLines("ORIFICE"),
                OutletLinks = inpFileService.GetLines("OUTLET"),
                Pollutants = inpFileService.GetLines("POLLUT"),
                Groundwaters = inpFileService.GetLines("GROUNDWATER"),
                SnowPacks = inpFileService.GetLines("SNOWPACK"),
            };
        }

        private void HandleBoundariesConditions(
                SwmmModelRunConfiguration swmmModelRunConfiguration,
                ModelExecution modelExecution,
                SwmmModelRunStartInfo startInfo,
                HydraulicModelSetUpContext context,
                IInpFileService inpFileService)
        {
            // Every task queries data over the same window as the simulation dates written into
            // the options.
            var timeQueryOptions = new SwmmTimeQueryOptions
            {
                Start = startInfo.StartTime,
                End = startInfo.EndTime
            };
            var boundaryConditionContext = new BoundaryConditionContext
            {
                ExecutionEntityStore = this.executionEntityStore,
                SwmmTimeSeriesService = this.swmmTimeSeriesService,
                TimeQueryOptions = timeQueryOptions,
                RunDirectory = modelExecution.RunDirectory,
                LoadedInpFileService = inpFileService,
                CancellationToken = context.CancellationToken,
                WriteTimeSeriesInExternalFile = (swmmModelRunConfiguration.Model as SwmmModel).WriteTimeSeriesInExternalFiles
        };
            // Tasks run in a fixed order: rain, inflow, time series, level, pollutant. Each is
            // awaited synchronously, so edits to the shared inp content never overlap.
            var rainTask = new RainBoundariesConditionsTask();
            foreach (var rainConfiguration in swmmModelRunConfiguration.RainBoundaryConfigurations)
            {
                rainTask.ExecuteAsync(rainConfiguration, boundaryConditionContext).GetAwaiter().GetResult();
            }

            var flowTask = new InflowBoundaryConditionTask();
            foreach (var flowConfiguration in swmmModelRunConfiguration.FlowBoundaryConfigurations)
            {
                flowTask.ExecuteAsync(flowConfiguration, boundaryConditionContext).GetAwaiter().GetResult();
            }

            var timeSeriesTask = new TimeSeriesBoundariesConditionsTask();
            foreach (var timeSeriesConfiguration in swmmModelRunConfiguration.TimeSeriesBoundariesConfiguration)
            {
                // Time-series boundaries also receive the execution's forecast time, unlike the
                // other task kinds.
                timeSeriesTask.ExecuteAsync(timeSeriesConfiguration, boundaryConditionContext, modelExecution.ForecastTime).GetAwaiter().GetResult();
            }

            var levelTask = new LevelBoundariesConditionsTask();
            foreach (var levelConfiguration in swmmModelRunConfiguration.LevelBoundaryConfigurations)
            {
                levelTask.ExecuteAsync(levelConfiguration, boundaryConditionContext).GetAwaiter().GetResult();
            }

            var pollutionTask = new PollutantBoundaryConditionTask();
            foreach (var pollutionConfiguration in swmmModelRunConfiguration.PollutantsBoundaryConfigurations)
            {
                pollutionTask.ExecuteAsync(pollutionConfiguration, boundaryConditionContext).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Each extra file is stored as base64, decoded and written under its own name in the run
        /// directory. An existing file is overwritten, and invalid base64 throws FormatException.
        /// </summary>
        private void HandleAdditionalModelFiles(string runDirectory, SwmmModel swmmModel)
        {
            foreach (var additionalFile in swmmModel.AdditionalModelFiles)
            {
                File.WriteAllBytes(Path.Combine(runDirectory, additionalFile.FileName), Convert.FromBase64String(additionalFile.FileContent));
            }
        }

        /// <summary>
        /// Besides hotstart lines, this rewrites report step, thread count and the simulation and
        /// report dates. Dates use invariant MM/dd/yyyy and HH:mm:ss formats, and reporting starts
        /// at the simulation start.
        /// </summary>
        private void HandleHotstartConfiguration(SwmmModelRunConfiguration runConfiguration, string inputHotstart, SwmmModelRunStartInfo startInfo, IInpFileService inpFileService)
        {
            inpFileService.ReplaceOption("REPORT_STEP", runConfiguration.ResultsTimeStep.ToString());
            inpFileService.ReplaceOption("THREADS", runConfiguration.NumberOfThreads.ToString());
            inpFileService.ReplaceOption("START_DATE", startInfo.StartTime.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
            inpFileService.ReplaceOption("START_TIME", startInfo.StartTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
            inpFileService.ReplaceOption("REPORT_START_DATE", startInfo.StartTime.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
            inpFileService.ReplaceOption("REPORT_START_TIME", startInfo.StartTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
            inpFileService.ReplaceOption("END_DATE", startInfo.EndTime.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
            inpFileService.ReplaceOption("END_TIME", startInfo.EndTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture));

            this.HandleFilesSectionHotStart(inputHotstart, inpFileService);
        }

        /// <summary>
        /// Any existing SAVE or USE HOTSTART lines are removed first, so lines already in the model
        /// content are not duplicated.
        /// </summary>
        private void HandleFilesSectionHotStart(string inputHotstart, IInpFileService inpFileService)
        {
            inpFileService.RemoveFromSection("FILES", new List<string>() { "SAVE HOTSTART", "USE HOTSTART" });
            // Every run saves its final state to output_hotstart.hsf, which a later run can use as
            // its hotstart.
            var lines = new List<string>() { "SAVE HOTSTART \"output_hotstart.hsf\"" };

            // USE HOTSTART is added only when a hotstart file was prepared from a previous run.
            if (!string.IsNullOrEmpty(inputHotstart))
            {
                lines.Add($"USE HOTSTART \"{inputHotstart}\"");
            }

            inpFileService.AddToSection("FILES", lines);
        }

        private void HandleForceExportAllResults(SwmmModel swmmModel, IInpFileService inpFileService)
        {
            // When set, the whole REPORT section is replaced so every subcatchment, node and link
            // is reported.
            if (swmmModel.ForceExportAllResults)
            {
                var lines = new List<string>()
                {
                    "SUBCATCHMENTS ALL",
                    "NODES ALL",
                    "LINKS ALL",
                };
                inpFileService.ReplaceSection("REPORT", lines);
            }
        }

        private void CleanupHistory(HydraulicModelExecutionContext context)
        {
            ValidationHelper.IsNotNull(context);

            var runConfiguration = context.RunConfiguration;

            // Deletes this model's executions older than current time minus RunHistoryToKeep, e.g.
            // a 7-day history at 12:00 removes runs from before 12:00 seven days earlier.
            context.TaskExecutionContext.ModelExecutionRepository.DeleteHistory<SwmmHydraulicModelExecution>(context.TaskExecutionContext.CurrentTime - runConfiguration.RunHistoryToKeep, runConfiguration.Model);
        }

        private SwmmHydraulicModelExecution CreateModelExecution(IInfluxTaskExecutionContext context, SwmmModelRunStartInfo startInfo, RunConfiguration runConfiguration, ModelExecution? previousRun)
        {
            ValidationHelper.IsNotNull(context);
            ValidationHelper.IsNotNull(startInfo);

            context.CancellationToken.ThrowIfCancellationRequested();

            // The execution name combines the configuration name with a localized run-type suffix.
            // The execution record is saved before its run directory is created.
            var modelExecution = context.ModelExecutionRepository.CreateNewModelExecution<SwmmHydraulicModelExecution>(runConfiguration.Model, this.GetModelNameByRunType(runConfiguration.Name, startInfo.RunType), startInfo.TimeOfForecast);

            modelExecution.Hindcast = startInfo.Hindcast;
            modelExecution.Forecast = startInfo.Forecast;
            modelExecution.RunConfigurationId = runConfiguration.Id;
            // Null when the run is not based on a previous execution.
            modelExecution.PreviousRunId = previousRun?.Id;
            modelExecution.RunType = startInfo.RunType;
            modelExecution.ExecutionMachine = SwmmEnvironment.RemoteNodeAddress;

            context.ModelExecutionRepository.Save(modelExecution);

            // The directory is created only if absent, so an existing directory and its files are
            // reused as is.
            if (!Directory.Exists(modelExecution.RunDirectory))
            {
                Directory.CreateDirectory(modelExecution.RunDirectory);
            }

            return modelExecution;
        }

        private string GetModelNameByRunType(string modelName, SwmmRunType runType)
        {
            // Only Observation and Forecast have a suffix; any other run type falls through to the
            // exception.
            switch (runType)
            {
                case SwmmRunType.Observation:
                    return $"{modelName} - {LocalizableString.FromFormatCurrentCulture(SwmmResources.ModelExecutionNameSuffixObservation)}";
                case SwmmRunType.Forecast:
                    return $"{modelName} - {LocalizableString.FromFormatCurrentCulture(SwmmResources.ModelExecutionNameSuffixForecast)}";
            }

            throw new InvalidOperationException("No name associated to SwmmRunType");
        }

        private DateTime GetTimeOfForecast(DateTime runDateTime, RunConfiguration runConfiguration)
        {
            // The time of forecast is aligned to the scheduler period length.
            return runDateTime.RoundDate(runConfiguration.InfluxScheduler.Period.TimeSpan);
        }
    }
}
