/*
 * Runs a SWMM model on a remote node and checks the files a run leaves behind. Execute merges
 * per-run settings from the context with connection settings from SwmmEnvironment to build the
 * process information, builds a second context for cancellation, progress and job identity, and
 * hands both to RemoteExecutionBehavior.Execute. CheckRunExecution looks for output.out and
 * report.rpt in a run directory and throws on the first one that is missing.
 */
using Microsoft.Extensions.Logging;
using FendaVia.Em2s;
using FendaVia.Em2s.Core;
using FendaVia.Influx.Core.HydraulicExecution;
using FendaVia.Influx.Model.Hydraulic.Execution;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace FendaVia.Influx.Swmm.Execution
{
    /// <summary>
    /// Implementation of <see cref="ISwmmHydraulicExecutable"/> for remote SWMM execution.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Calls external dll")]
    public class RemoteSwmmExecutable(ILogger<ISwmmHydraulicExecutable> logger) : ISwmmHydraulicExecutable
    {
        internal const string Localhost = "localhost";
        private readonly ILogger<ISwmmHydraulicExecutable> logger = logger;

        /// <summary>
        /// Executes a run model (s.w.m.m.)
        /// </summary>
        /// <param name="context">context model</param>
        /// <returns>run directory path</returns>
        public string Execute(SwmmExecutableContext context)
        {
            // The address in this message comes from SwmmEnvironment, not from the context, so it
            // names the node actually contacted.
            logger.LogInformation($"Starting swmm remote process on '{SwmmEnvironment.RemoteNodeAddress}' Job name='{context.JobUniqueName}', Job desc='{context.JobDescription}'");
            // Profile name, timeout and run directory vary per run, while port, address,
            // credentials and SSL come from shared environment settings.
            var processInformation = RemoteExecutionBehavior.PrepareRunInformation(new RemoteProcessInformationContext
            {
                ExecutableProfileName = context.ExecutableProfileName,
                ExecutionTimeout = context.ExecutionTimeout,
                RunDirectory = context.RunDirectory,
                RemoteNodePort = SwmmEnvironment.RemoteNodePort,
                RemoteNodeAddress = SwmmEnvironment.RemoteNodeAddress,
                RemoteNodeUserName = SwmmEnvironment.RemoteNodeUserName,
                RemoteNodePassword = SwmmEnvironment.RemoteNodePassword,
                UseSsl = SwmmEnvironment.RemoteNodeUseSsl,
                ProcessStartLog = StringHelper.FormatCurrentCulture(SwmmResources.SwmmProcessStarting, SwmmEnvironment.RemoteNodeAddress, context.ExecutableProfileName, context.RunDirectory),
                Logger = logger
            });

            // EndOfProcess and TaskProgressResource are resource strings, kept apart from the
            // connection settings above.
            var remoteExecutionContext = new RemoteExecutionContext
            {
                CancellationToken = context.CancellationToken,
                EndOfProcess = SwmmResources.SwmmProcessEnd,
                JobDescription = context.JobDescription,
                JobUniqueName = context.JobUniqueName,
                TaskProgress = context.Task,
                TaskProgressResource = SwmmResources.SwmmProcessStarted,
                Logger = logger
            };
            // The returned string is whatever RemoteExecutionBehavior.Execute gives back.
            return RemoteExecutionBehavior.Execute(processInformation, remoteExecutionContext);
        }

        /// <summary>
        /// Checks if the run has been executed correctly.
        /// </summary>
        /// <param name="runDirectory">The run folder.</param>
        public void CheckRunExecution(string runDirectory)
        {
            // Output is checked before the report, so when both are missing the exception names
            // output.out.
            CheckFileExistence(Path.Combine(runDirectory, "output.out"));

            CheckFileExistence(Path.Combine(runDirectory, "report.rpt"));
        }

        /// <summary>
        /// A blank path fails the ValidationHelper check before File.Exists runs.
        /// </summary>
        internal void CheckFileExistence(string filePath)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(filePath);
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"Something goes wrong, '{filePath}' file not found, check run log file.");
            }
        }
    }
}
