/*
 * Reads and writes time series for SWMM runs: GetSamples returns double samples for one series
 * under time query options, and WriteTimeSeriesDataAsync writes series data for a run directory,
 * optionally into external files.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.Swmm.Tasks;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.Swmm
{
    public interface ISwmmTimeSeriesService
    {
        List<DataSample<double>> GetSamples(ScalarTimeSeries series, SwmmTimeQueryOptions timeQueryOptions, CancellationToken cancellationToken);

        Task WriteTimeSeriesDataAsync(IInpFileService inpFileService, IEnumerable<IFileWritableTimeSeriesData> fileWritableTimeSeriesData, string runDirectory, SwmmTimeQueryOptions queryOptions, bool writeInExternalFiles, CancellationToken cancellationToken);
    }
}
