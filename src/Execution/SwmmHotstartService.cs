using FendaVia.Influx.Execution;
using FendaVia.Influx.Model.Hydraulic.Execution;
using FendaVia.Influx.Model.Hydraulic;

namespace FendaVia.Influx.Swmm.Execution
{
    /// <summary>
    /// Chooses which earlier successful run a new run warm-starts from, based on run type and the
    /// forecast time.
    /// </summary>
    internal class SwmmHotstartService : IHotstartService
    {
        private readonly IHydraulicModelRunService runService;
        private readonly SwmmRunType swmmRunType;

        public SwmmHotstartService(IHydraulicModelRunService runService, SwmmRunType swmmRunType)
        {
            this.runService = runService;
            this.swmmRunType = swmmRunType;
        }

        public ModelExecution GetPreviousRun(
            IInfluxTaskExecutionContext context,
            HydraulicModelRunStartInfo startInfo, 
            RunConfiguration runConfiguration)
        {
            // Returns null (cold start) only when both the flag is set and the run type is
            // Observation; a forecast ignores the flag.
            if((startInfo.ForceColdStart) && swmmRunType == SwmmRunType.Observation)
            {
                return null;
            }
            var endTime = startInfo.TimeOfForecast;
            var startTime = startInfo.TimeOfForecast;
            // A manual run searches at its own start time whatever the run type.
            if(startInfo.IsManualExecution)
            {
                endTime = startInfo.StartTime;
                startTime = startInfo.StartTime;
            }
            else if(swmmRunType == SwmmRunType.Observation)
            {
                // An observation run looks back: the search window runs from forecast time minus Hindcast
                // up to forecast time minus Initialization.
                endTime = startInfo.TimeOfForecast.Subtract(runConfiguration.Initialization);
                startTime = startInfo.TimeOfForecast.Subtract(runConfiguration.Hindcast);
            }
            else if (swmmRunType == SwmmRunType.Forecast)
            {
                endTime = startInfo.TimeOfForecast;
                startTime = startInfo.TimeOfForecast;
            }
            return runService.GetLastRunSuccessfulExecution(context.ModelExecutionRepository, startInfo, runConfiguration, startTime, endTime);
        }
    }
}
