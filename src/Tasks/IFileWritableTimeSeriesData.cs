/*
 * Describes time-series data written to a file: file and series names, a line data source, and
 * conversions to text.
 */
using System.Collections.Generic;
using System.Threading;

namespace FendaVia.Influx.Swmm.Tasks
{
    public interface IFileWritableTimeSeriesData
    {
        public string FileName { get; }

        public string TimeSeriesName { get; }

        public ILineDataSource LineDataSource { get; }

        public string ToTimeSeriesLine();

        /// <summary>
        /// Cancellable, and limited to what the query options select.
        /// </summary>
        List<string> ToTimeSeriesContent(SwmmTimeQueryOptions queryOptions, CancellationToken cancellationToken);
    }
}
