/*
 * Checks and derives the settings one SWMM run needs from a run configuration, a run directory, a
 * progress task and a cancellation token. Every value is fixed in the constructor and exposed
 * through getters.
 */
using FendaVia.Influx.Execution;
using FendaVia.Influx.Model.Hydraulic;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using FendaVia.Em2s;

namespace FendaVia.Influx.Swmm.Execution
{
    [ExcludeFromCodeCoverage]
    public class SwmmExecutableContext
    {
        public SwmmExecutableContext(
            RunConfiguration runConfiguration,
            string runDirectory,
            TaskProgress executeTask,
            CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(runConfiguration);
            ValidationHelper.IsNotNullOrWhiteSpace(runDirectory);
            ValidationHelper.IsNotNull(executeTask);

            // Any model other than a SwmmModel makes the constructor throw
            // InvalidOperationException.
            if (runConfiguration.Model is not Entities.SwmmModel swmmModel)
            {
                throw new InvalidOperationException("Cannot found a valid model in the run configuration.");
            }

            ModelName = swmmModel.Name;
            ExecutableProfileName = swmmModel.ExecutableProfileName;
            RunDirectory = runDirectory;
            ExecutionTimeout = runConfiguration.Timeout;
            Task = executeTask;
            CancellationToken = cancellationToken;
            // Spaces are removed from both names, so model "North Basin" with run "Daily Run"
            // gives NorthBasin_DailyRun_Swmm.
            JobUniqueName = ModelName.Replace(" ", string.Empty).Trim() + "_" +
                            runConfiguration.Name.Replace(" ", string.Empty).Trim() + "_Swmm";
            JobDescription = $"Swmm {ModelName} - {runConfiguration.Name} [{Environment.MachineName}]";
            // The simulation id is read from shared static options only here, so a later change
            // does not reach this instance. When the id is set, it is appended to the unique name
            // and shown in the description.
            if (InfluxAsyncQueryOptions.SimulationId.HasValue)
            {
                JobUniqueName += $"_Simulation_{InfluxAsyncQueryOptions.SimulationId.Value}";
                JobDescription = $"Swmm {ModelName} - {runConfiguration.Name} (Simulation ID : {InfluxAsyncQueryOptions.SimulationId.Value}) [{Environment.MachineName}]";
            }
        }

        public string ModelName { get; }

        public string ExecutableProfileName { get; }

        public string JobUniqueName { get; }

        public string JobDescription { get; }

        public string RunDirectory { get; }

        public TimeSpan ExecutionTimeout { get; }

        public TaskProgress Task { get; }

        public CancellationToken CancellationToken { get; }
    }
}
