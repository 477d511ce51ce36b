/*
 * Handles hotstart files in three steps: loading content from an update context, applying it as
 * initial conditions at a start time, and setting up a current run from a previous one.
 */
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.Swmm.Execution.HotStart;
using System;
using System.Collections.Generic;

namespace FendaVia.Influx.Swmm.Execution
{
    public interface ISwmmHotstartFileService
    {
        HotStartFileContent LoadHotstart(HotstartUpdateContext hotstartUpdateContext);

        void UpdateInitialConditions(SwmmModelRunConfiguration runConfiguration, DateTime startTime, HotStartFileContent hotStartFileContent);

        string SetupHotstart(SwmmHydraulicModelExecution currentRun, SwmmHydraulicModelExecution previousRun, IEnumerable<string> additionalFilesSuffixes);
    }
}
