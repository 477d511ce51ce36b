/*
 * Supplies raw rain samples from a scalar time series for the base class to resample into hourly
 * intensities.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Scenario.Entities;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Swmm.Tasks
{
    internal class RainScalarTimeSeriesLineDataSource : RainLineDataSource
    {
        private readonly ScalarTimeSeries scalarTimeSeries;

        public RainScalarTimeSeriesLineDataSource(ScalarTimeSeries scalarTimeSeries)
        {
            this.scalarTimeSeries = scalarTimeSeries;
        }

        protected override DataSample<double>[] GetSamplesBeforeResampling(SwmmTimeQueryOptions queryOptions, CancellationToken cancellationToken)
        {
            // Samples earlier than Start are dropped here, so they cannot act as the base class's
            // next sample or feed its spacing projection.
            return this.scalarTimeSeries.GetBestDataSamples(queryOptions.Start, queryOptions.End, true)
                .Where(ds => ds.Time >= queryOptions.Start)
                .ToArray();
        }
    }
}
