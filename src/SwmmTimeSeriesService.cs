/*
 * Writes SWMM time series data for a run, either inline in the TIMESERIES section of the input
 * file, or as reference lines in that section plus one data file per series in the run directory.
 * WriteTimeSeriesDataAsync picks the mode. In the external-file mode, the section is updated
 * before any file is written. Each series supplies its samples from its line data source over the
 * query window. GetSamples separately returns a series' best samples between the query start and
 * end.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FendaVia.Em2s.IO;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.Swmm.Tasks;
using FendaVia.Influx.TimeSeries;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;

namespace FendaVia.Influx.Swmm
{
    /// <summary>
    /// This class aims to have basic testable methods to retrieve and update SWMM input and output files.
    /// </summary>
    internal class SwmmTimeSeriesService : ISwmmTimeSeriesService
    {
        public List<DataSample<double>> GetSamples(ScalarTimeSeries series, SwmmTimeQueryOptions timeQueryOptions, CancellationToken cancellationToken)
        {
            return series.GetBestDataSamples(timeQueryOptions.Start, timeQueryOptions.End).ToList();
        }

        public async Task WriteTimeSeriesDataAsync(IInpFileService inpFileService, IEnumerable<IFileWritableTimeSeriesData> fileWritableTimeSeriesData, string runDirectory, SwmmTimeQueryOptions queryOptions, bool writeInExternalFiles, CancellationToken cancellationToken)
        {
            // When true, the input file only receives reference lines and the values go to
            // separate files; otherwise every value is written inline.
            if (writeInExternalFiles)
            {
                await UpdateTimeSeriesDataInInpAndCreateTimeSeriesFileAsync(inpFileService, fileWritableTimeSeriesData, runDirectory, queryOptions, cancellationToken)
                    .ConfigureAwait(false);
            }
            else
            {
                UpdateTimeSeriesDataInInp(inpFileService, fileWritableTimeSeriesData, queryOptions, cancellationToken);
            }
        }

        private static void UpdateTimeSeriesDataInInp(IInpFileService inpFileService, IEnumerable<IFileWritableTimeSeriesData> fileWritableTimeSeriesData, SwmmTimeQueryOptions queryOptions, CancellationToken cancellationToken)
        {
            var timeSeriesContent = fileWritableTimeSeriesData
                .SelectMany(line => line.ToTimeSeriesContent(queryOptions, cancellationToken))
                .ToList();
            // With no content, the section is left untouched instead of receiving an empty block.
            if (timeSeriesContent.Count > 0)
            {
                inpFileService.AddToSection("TIMESERIES", timeSeriesContent);
            }
        }

        private Task UpdateTimeSeriesDataInInpAndCreateTimeSeriesFileAsync(IInpFileService inpFileService, IEnumerable<IFileWritableTimeSeriesData> fileWritableTimeSeriesData, string runDirectory, SwmmTimeQueryOptions queryOptions, CancellationToken cancellationToken)
        {
            // Only one line per series is added here; the sample values themselves are written by
            // CreateDataFilesAsync.
            var timeSeriesContent = fileWritableTimeSeriesData
                .Select(line => line.ToTimeSeriesLine())
                .ToList();
            if (timeSeriesContent.Count > 0)
            {
                inpFileService.AddToSection("TIMESERIES", timeSeriesContent);
            }

            // The file-writing task is returned without awaiting, so the files are complete only
            // once the caller awaits it.
            return CreateDataFilesAsync(fileWritableTimeSeriesData, runDirectory, queryOptions, cancellationToken);
        }

        private async Task CreateDataFilesAsync(IEnumerable<IFileWritableTimeSeriesData> fileWritableTimeSeriesData, string runDirectory, SwmmTimeQueryOptions queryOptions, CancellationToken cancellationToken)
        {
            foreach (var timeSeriesData in fileWritableTimeSeriesData)
            {
                // Cancellation is checked once per series, before its file is created.
                cancellationToken.ThrowIfCancellationRequested();
                // Double quotes are removed only for the path, so a name written with surrounding
                // quotes becomes a plain file name, while the header line keeps the name as given.
                var filePath = Path.Combine(runDirectory, timeSeriesData.FileName.Replace("\"", string.Empty));
                var samples = timeSeriesData.LineDataSource.GetSamples(queryOptions, cancellationToken);
                await CreateTimeSeriesFileAsync(samples, filePath, timeSeriesData.FileName);
            }
        }

        private async Task CreateTimeSeriesFileAsync(DataSample<double>[] samples, string filePath, string fileName)
        {
            // File.Create replaces any existing file with the same path.
            using var fs = File.Create(filePath);
            using var sw = new StreamWriter(fs);

            await sw.WriteLineAsync("; File: \"" + fileName + "\"");

            // Missing samples are dropped. Each remaining sample becomes a line of month/day/year,
            // 24-hour time with seconds, then the value, all formatted with the invariant culture
            // so the decimal separator is a dot.
            var dataLines = samples.Where(sample => sample.IsNotMissing())
                .Select(sample =>
                    $"{sample.Time.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)} {sample.Value.ToString(CultureInfo.InvariantCulture)}")
                .ToList();

            sw.WriteLines(dataLines);
            sw.Close();
        }
    }
}
