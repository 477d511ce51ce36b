/*
 * Declares converting run result elements, given a read query, into a list of hydraulic model
 * element results.
 */
using FendaVia.Influx.Model.Hydraulic.Execution;
using FendaVia.Influx.Swmm.Output;
using System.Collections.Generic;

namespace FendaVia.Influx.Swmm.Execution
{
    public interface ISwmmResultConverterService
    {
        IList<HydraulicModelElementResults> ConvertRunResult(SwmmReadResultQuery query, SwmmRunResultElements swmmResults);
    }
}
