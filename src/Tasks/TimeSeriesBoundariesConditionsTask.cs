/*
 * Writes one boundary time series for a run. Unless a conditional check rules it out for the
 * forecast time, it wraps the configured model input in a single named line. It then hands that
 * line to the time series service along with the run's directory, time options and file choice.
 * The nested record renders the line both as a reference to a named .dat file and as one content
 * line per sample.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Scenario.BoundaryCondition;
using FendaVia.Influx.Scenario.Entities;
using System.Globalization;

namespace FendaVia.Influx.Swmm.Tasks
{
    internal class TimeSeriesBoundariesConditionsTask
    {
        public async Task ExecuteAsync(TimeSeriesBoundariesConfiguration configuration, BoundaryConditionContext context, DateTime timeOfForecast)
        {
            // A missing conditional series yields null, not false, so the series is still written.
            if (configuration.ConditionalTimeSeries?.IsApplicable(timeOfForecast) == false)
            {
                return;
            }

            var timeSeriesBoundaryLines = new List<TimeSeriesBoundaryLine>{new()
            {
                Name = configuration.Name,
                LineDataSource = new ModelMixedInputLineDataSource(configuration.ModelMixedInput),
            }};
            await context.SwmmTimeSeriesService.WriteTimeSeriesDataAsync(context.LoadedInpFileService, timeSeriesBoundaryLines, context.RunDirectory, context.TimeQueryOptions, context.WriteTimeSeriesInExternalFile, context.CancellationToken).ConfigureAwait(false);
        }

        private sealed record TimeSeriesBoundaryLine : IFileWritableTimeSeriesData
        {
            public string TimeSeriesName => Name;

            internal string Name { get; init; }

            public string FileName => Name + ".dat";

            public ILineDataSource LineDataSource { get; init; }

            public List<string> ToTimeSeriesContent(SwmmTimeQueryOptions queryOptions, CancellationToken cancellationToken)
            {
                // Each line holds the name, a month/day/year 24-hour timestamp and the value,
                // separated by spaces; invariant culture keeps the decimal separator a period.
                return LineDataSource.GetSamples(queryOptions, cancellationToken)
                    .Select(sample => $"{Name}{' '}{sample.Time.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)}{' '}{sample.Value.ToString(CultureInfo.InvariantCulture)}").ToList();
            }

            public string ToTimeSeriesLine()
            {
                // For name R1 this yields "R1 FILE R1.dat", which points the series at its
                // external data file.
                return $"{Name}{' '}{"FILE"}{' '}{FileName}";
            }
        }
    }
}
