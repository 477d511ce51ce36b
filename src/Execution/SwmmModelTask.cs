/*
 * Runs a SWMM model task as up to two consecutive runs, an observation run and then a forecast
 * run, both using one run service. Each run builds its start info and looks up a previous run
 * through a hotstart service bound to the run type. It then executes inside the helper that
 * records execution and fault time series. The forecast run is dropped when no previous run exists
 * or its forecast length is zero. Result reading keeps the base behaviour but makes the model
 * series check mandatory.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Model.Hydraulic.Execution;

namespace FendaVia.Influx.Swmm.Execution
{
    public class SwmmModelTask : HydraulicModelTask
    {
        public SwmmModelTask(RunConfiguration runConfiguration) : base(runConfiguration) { }

        public override void Execute(IInfluxTaskExecutionContext context)
        {
            ValidationHelper.IsNotNull(context, null);

            var runService = GetRunService();

            ExecuteRun(context, SwmmRunType.Observation, runService);

            ExecuteRun(context, SwmmRunType.Forecast, runService);
        }

        protected override HydraulicModelResultReadingContext PrepareReadingContext(IInfluxTaskExecutionContext context, HydraulicModelRunStartInfo startInfo, RunConfiguration runConfiguration, string runDirectory, TaskProgress progress)
        {
            var response = base.PrepareReadingContext(context, startInfo, runConfiguration, runDirectory, progress);
            response.AreModelSeriesCheckMandatoryForReading = true;

            return response;
        }

        private void ExecuteRun(IInfluxTaskExecutionContext context, SwmmRunType runType, IHydraulicModelRunService runService)
        {
            var startInfo = runService.CreateRunStartInfo(context, runConfiguration) as SwmmModelRunStartInfo;
            startInfo.RunType = runType;
            var hotstartService = new SwmmHotstartService(runService, runType);
            var previousRun = hotstartService.GetPreviousRun(context, startInfo, runConfiguration);

            if (previousRun != null)
            {
                startInfo.PreviousRunTimeOfForecast = previousRun.ForecastTime;
            }

            // The observation run has no such guard; for example, a start info whose Forecast is 0
            // seconds still gets an observation run but no forecast run.
            if (runType == SwmmRunType.Forecast && (previousRun == null || startInfo.Forecast.TotalSeconds == 0))
            {
                return;
            }

            TaskExecutionHelper.ExecuteModelAndSaveExecutionAndFaultTimeSeries(runConfiguration.Model, context, _ =>
            {
                ExecuteRun(context, startInfo, hotstartService);
            });
        }
    }
}
