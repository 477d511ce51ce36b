/*
 * Returns the scalar time series samples between the query's start and end as they are, with no
 * resampling or intensity conversion, unlike the rain sources.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Scenario.Entities;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Swmm.Tasks
{
    internal class ScalarTimeSeriesLineDataSource : ILineDataSource
    {
        private readonly ScalarTimeSeries scalarTimeSeries;

        public ScalarTimeSeriesLineDataSource(ScalarTimeSeries scalarTimeSeries)
        {
            this.scalarTimeSeries = scalarTimeSeries;
        }

        public DataSample<double>[] GetSamples(SwmmTimeQueryOptions queryOptions, CancellationToken cancellationToken)
        {
            return this.scalarTimeSeries.GetBestDataSamples(queryOptions.Start, queryOptions.End, false);
        }
    }
}
