/*
 * Parses single data rows of a text report into result time series. Each row is split on spaces,
 * its first two columns form a UTC timestamp, and fixed columns feed the node, link or
 * subcatchment series. Trailing columns are matched by position to the column names passed in, and
 * a PollutantResult is created the first time a name is seen on a result.
 */
namespace FendaVia.Influx.Swmm.Project.Report
{
    using System;
    using System.Globalization;
    using System.Linq;

    using FendaVia.Em2s;

    internal class ReportLineReader
    {
        public static void ProcessNodeLine(string line, NodeResult nodeResult, params string[] pollutants)
        {
            // Splitting on single spaces with empty entries removed treats any run of spaces as
            // one separator, so no column may contain a space itself.
            var columnValues = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // A node row must have exactly date, time, four values and one column per pollutant;
            // e.g. two pollutants require 8 columns, and 7 or 9 throw.
            if (columnValues.Length != 6 + pollutants.Length)
            {
                throw new NotSupportedException($"Line {line} can't be read as result");
            }

            // Date and time are joined and parsed with the invariant culture, assumed to be UTC
            // and returned as UTC.
            var date = DateTime.Parse(
                columnValues[0] + " " + columnValues[1],
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

            // Columns 2, 4 and 5 give inflow, depth and head; column 3 is not read.
            var averageHourlyInflow = double.Parse(columnValues[2], CultureInfo.InvariantCulture);
            var depthOfWater = double.Parse(columnValues[4], CultureInfo.InvariantCulture);
            var head = double.Parse(columnValues[5], CultureInfo.InvariantCulture);

            for (int i = 0; i < pollutants.Length; i++)
            {
                var value = double.Parse(columnValues[6 + i], CultureInfo.InvariantCulture);

                var pollutant = pollutants[i];
                // Looks up an existing series by exact name so that later rows append to the same
                // PollutantResult.
                var pollutantResult = nodeResult.Pollutants.FirstOrDefault(e => e.Name == pollutant);
                if (pollutantResult == null)
                {
                    pollutantResult = new PollutantResult(pollutant);
                    nodeResult.Pollutants.Add(pollutantResult);
                }

                pollutantResult.Samples.Add(new SampleDouble(date, value));
            }

            nodeResult.Inflow.Add(new SampleDouble(date, averageHourlyInflow));
            nodeResult.Depth.Add(new SampleDouble(date, depthOfWater));
            nodeResult.Head.Add(new SampleDouble(date, head));
        }

        public static void ProcessLinkLine(string line, LinkResult linkResult, params string[] pollutants)
        {
            var columnValues = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (columnValues.Length != 6 + pollutants.Length)
            {
                throw new NotSupportedException($"Line {line} can't be read as result");
            }

            var date = DateTime.Parse(
                columnValues[0] + " " + columnValues[1],
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

            var flow = double.Parse(columnValues[2], CultureInfo.InvariantCulture);
            var depth = double.Parse(columnValues[4], CultureInfo.InvariantCulture);
            // The value stored as capacity is column 5; column 3 is skipped, as for nodes.
            var flowFull = double.Parse(columnValues[5], CultureInfo.InvariantCulture);

            for (int i = 0; i < pollutants.Length; i++)
            {
                var value = double.Parse(columnValues[6 + i], CultureInfo.InvariantCulture);

                var pollutant = pollutants[i];
                var pollutantResult = linkResult.Pollutants.FirstOrDefault(e => e.Name == pollutant);
                if (pollutantResult == null)
                {
                    pollutantResult = new PollutantResult(pollutant);
                    linkResult.Pollutants.Add(pollutantResult);
                }

                pollutantResult.Samples.Add(new SampleDouble(date, value));
            }

            linkResult.Flow.Add(new SampleDouble(date, flow));
            linkResult.Depth.Add(new SampleDouble(date, depth));
            linkResult.Capacity.Add(new SampleDouble(date, flowFull));
        }

        public static void ProcessSubCatchmentLine(string line, SubcatchmentResult subcatchmentResult, params string[] extraParameters)
        {
            var columnValues = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // Unlike node and link rows, only an upper bound is checked: up to 5 + 2 × names
            // columns are accepted, and a short row throws IndexOutOfRangeException when a missing
            // column is read.
            if (columnValues.Length > 5 + (2 * extraParameters.Length))
            {
                throw new NotSupportedException($"Line {line} can't be read as result");
            }

            var date = DateTime.Parse(
                columnValues[0] + " " + columnValues[1],
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

            // Runoff is column 4, and name i reads column 5 + i.
            var runOff = double.Parse(columnValues[4], CultureInfo.InvariantCulture);

            for (int i = 0; i < extraParameters.Length; i++)
            {
                var value = double.Parse(columnValues[5 + i], CultureInfo.InvariantCulture);

                var pollutant = extraParameters[i];
                // A column named "snow depth", in any case, feeds SnowDepth rather than a
                // pollutant.
                if (pollutant.Equals("snow depth", StringComparison.InvariantCultureIgnoreCase))
                {
                    subcatchmentResult.SnowDepth.Add(new SampleDouble(date, value));
                }
                else if (pollutant.EndsWith("_BU", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Build-up columns end in "_BU": e.g. "TSS_BU" becomes "TSS", and its value is
                    // kept only if a TSS series already exists on this result, which happens once
                    // the plain TSS column has been processed on this row or an earlier one.
                    var pollutantName = pollutant.Replace("_BU", "", StringComparison.InvariantCultureIgnoreCase);
                    var pollutantResult = subcatchmentResult.Pollutants.FirstOrDefault(e => e.Name == pollutantName);
                    if (pollutantResult != null)
                    {
                        pollutantResult.BuildUpSamples.Add(new SampleDouble(date, value));
                    }
                }
                else
                {
                    var pollutantResult = subcatchmentResult.Pollutants.FirstOrDefault(e => e.Name == pollutant);
                    if (pollutantResult == null)
                    {
                        pollutantResult = new PollutantResult(pollutant);
                        subcatchmentResult.Pollutants.Add(pollutantResult);
                    }

                    pollutantResult.Samples.Add(new SampleDouble(date, value));
                }
            }

            subcatchmentResult.RunOff.Add(new SampleDouble(date, runOff));
        }
    }
}
