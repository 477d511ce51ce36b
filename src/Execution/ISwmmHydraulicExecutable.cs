/*
 * Declares running an execution from its context and checking a given run directory.
 */
using FendaVia.Influx.Model.Hydraulic.Execution;

namespace FendaVia.Influx.Swmm.Execution
{
    public interface ISwmmHydraulicExecutable
    {
        string Execute(SwmmExecutableContext context);

        void CheckRunExecution(string runDirectory);
    }
}
