using FendaVia.Influx.Execution;
using System.Diagnostics;
using System.Threading;

namespace FendaVia.Influx.Swmm
{
    /// <summary>
    /// Wrapper for command line calls of swmm5 Toolkit
    /// </summary>
    public interface ISwmmExecutable
    {
        /// <summary>
        /// Executes the swmm model
        /// </summary>
        /// <param name="startInfo">The start info.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="exitcode">The exitcode.</param>
        /// <param name="outputMessage">The output message.</param>
        /// <param name="modelName">Name of the model.</param>
        /// <param name="context">The context.</param>
        /// <param name="runTask">Object that holds task progress information</param>
        /// <returns>If the process was canceled or not</returns>
        bool Execute(ProcessStartInfo startInfo, CancellationToken cancellationToken, out int exitcode, out string outputMessage, string modelName, IInfluxTaskExecutionContext context, TaskProgress runTask);
    }
}
