using FendaVia.Em2s.TimeSeries;
using System.Threading;

namespace FendaVia.Influx.Swmm.Tasks
{
    /// <summary>
    /// Interface of line datasource that allow to get a list of pollutant concentration on a specific time range defined by the query options.
    /// </summary>
    public interface ILineDataSource
    {
        /// <summary>
        /// Method to get the list of pollutant concentration.
        /// </summary>
        /// <param name="queryOptions">Query options.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>List of pollutant concentration.</returns>
        DataSample<double>[] GetSamples(SwmmTimeQueryOptions queryOptions, CancellationToken cancellationToken);
    }
}
