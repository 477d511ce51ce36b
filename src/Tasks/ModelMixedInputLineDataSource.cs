/*
 * Adapts a ModelMixedInputDouble to ILineDataSource by querying its scalar samples over the run's
 * start, end and step.
 */
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Swmm.Tasks;

internal class ModelMixedInputLineDataSource(ModelMixedInputDouble modelMixedInputDouble) : ILineDataSource
{
    public virtual FendaVia.Em2s.TimeSeries.DataSample<double>[] GetSamples(
        SwmmTimeQueryOptions queryOptions,
        CancellationToken cancellationToken)
    {
        return modelMixedInputDouble.GetScalarDataSamples(new ModelInputDataQuery(queryOptions.Start, queryOptions.End,
            queryOptions.Step));
    }
}
