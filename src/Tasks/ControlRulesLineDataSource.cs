/*
 * Exposes a list of control rules as a line data source, turning each rule's start time and value
 * into a raw sample.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Model.Hydraulic;

namespace FendaVia.Influx.Swmm.Tasks
{
    public class ControlRulesLineDataSource : ILineDataSource
    {
        public ControlRulesLineDataSource(List<ControlRuleBase> rules)
        {
            Rules = rules;
        }

        public List<ControlRuleBase> Rules { get; set; }

        public DataSample<double>[] GetSamples(SwmmTimeQueryOptions queryOptions, CancellationToken cancellationToken)
        {
            // The query window and token are not used; every rule is returned, ordered by start
            // time.
            return Rules.Select(x =>  DataSampleHelper.CreateRaw(x.StartTime, x.Value)).OrderBy(x => x.Time).ToArray();
        }
    }
}
