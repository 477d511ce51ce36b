/*
 * Keeps temperature lines verbatim in their original order and lets the time-series line be
 * replaced.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;
    using System.Collections.Generic;

    public class Temperature : SwmmObject
    {
        public Temperature()
        {
            this.Values = new List<string>();
        }

        public Temperature(IEnumerable<ProjectLine> lines)
            : this()
        {
            foreach (var line in lines)
            {
                this.Values.Add(line.OriginalContent);
            }
        }

        public List<string> Values { get; private set; }

        public void SetTimeSeries(string name)
        {
            // Every existing line starting with TIMESERIES, in any case, is removed before the new
            // one is appended at the end, so exactly one remains; e.g. "T1" gives "TIMESERIES
            // T1".
            this.Values.RemoveAll(e => e.StartsWith("TIMESERIES", StringComparison.InvariantCultureIgnoreCase));
            var timeSeriesLine = string.Format("TIMESERIES    {0}", name);
            this.Values.Add(timeSeriesLine);
        }
    }
}
