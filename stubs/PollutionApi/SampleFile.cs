// Replacement for the pollution data API (not in this repository): the samples it serves, read from a data file.
using System.Globalization;

namespace PollutionApi;

/// <summary>
/// One sample of a series: the catchment name or series mnemonic, the UTC time, the value and its validity code.
/// </summary>
internal sealed record Sample(string Name, DateTime Time, double Value, int Validity);

/// <summary>
/// Reads the data file: one sample a line, <c>name;time;value[;validity]</c>; blank lines and lines starting with
/// <c>#</c> are skipped. Times are ISO 8601 and taken as UTC when they carry no offset; values use the invariant
/// culture; validity defaults to 0 (valid).
/// </summary>
internal static class SampleFile
{
    /// <summary>
    /// Reads every sample of the file, in file order.
    /// </summary>
    public static List<Sample> Read(string path)
    {
        var samples = new List<Sample>();
        int lineNumber = 0;
        foreach (string line in File.ReadLines(path))
        {
            lineNumber++;
            string text = line.Trim();
            if (text.Length == 0 || text.StartsWith('#'))
            {
                continue;
            }

            string[] fields = text.Split(';');
            if (fields.Length is < 3 or > 4)
            {
                throw new FormatException($"{path}:{lineNumber}: expected name;time;value[;validity], got '{line}'.");
            }

            samples.Add(new Sample(
                fields[0].Trim(),
                ParseUtc(fields[1]),
                double.Parse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture),
                fields.Length == 4 ? int.Parse(fields[3], CultureInfo.InvariantCulture) : 0));
        }

        return samples;
    }

    /// <summary>
    /// Parses an ISO 8601 time as UTC (a time without offset is UTC).
    /// </summary>
    public static DateTime ParseUtc(string text) =>
        DateTime.Parse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
}
