/*
 * Converts samples from a line data source into time series text, one line per sample with name,
 * timestamp and value, plus a single line that points the series at a file named after it.
 */
#nullable enable
using System.Globalization;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Swmm.Tasks;

namespace FendaVia.Influx.Swmm.Execution;

public sealed record TimeSeriesLine : IFileWritableTimeSeriesData
{
    private readonly string name;
    private readonly ILineDataSource lineSource;

    public string Name
    {
        get => name;
        init => name = value;
    }

    public string FileName => $"{Name}.dat";

    public ILineDataSource LineDataSource
    {
        get => lineSource;
        init => lineSource = value;
    }

    /// <inheritdoc />
    public string TimeSeriesName => Name;

    /// <inheritdoc />
    public List<string> ToTimeSeriesContent(SwmmTimeQueryOptions queryOptions, CancellationToken cancellationToken)
    {
        // Invariant culture keeps the date separators and decimal point the same on every machine
        // locale, so a value of 2.5 is written as 2.5.
        return LineDataSource.GetSamples(queryOptions, cancellationToken)
            .Select(sample =>
                $"{Name}{' '}{sample.Time.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)}{' '}{sample.Value.ToString(CultureInfo.InvariantCulture)}")
            .ToList();
    }

    /// <summary>
    /// For Name "R1" this yields "R1 FILE R1.dat".
    /// </summary>
    public string ToTimeSeriesLine() => $"{Name}{' '}{"FILE"}{' '}{FileName}";
}
