/*
 * Supplies raw rain samples by querying a mixed model input over the query's start, end and step.
 * The base class then turns them into hourly intensities.
 */
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Swmm.Tasks
{
    internal class RainModelMixedInputLineDataSource : RainLineDataSource
    {
        private readonly ModelMixedInputDouble modelMixedInputDouble;

        public RainModelMixedInputLineDataSource(ModelMixedInputDouble modelMixedInputDouble)
        {
            this.modelMixedInputDouble = modelMixedInputDouble;
        }

        protected override Em2s.TimeSeries.DataSample<double>[] GetSamplesBeforeResampling(SwmmTimeQueryOptions queryOptions, System.Threading.CancellationToken cancellationToken)
        {
            // The step is passed to the model input query as well, separate from the base class's
            // own resampling step.
            return this.modelMixedInputDouble.GetScalarDataSamples(new ModelInputDataQuery(queryOptions.Start, queryOptions.End, queryOptions.Step));
        }
    }
}
