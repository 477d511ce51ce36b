/*
 * Reads a text report as an alternative to the binary results file. It rejects a report that
 * contains an error line, then finds each element's section by its "<<< Node", "<<< Link" or "<<<
 * Subcatchment" header and hands the rows below it to ReportLineReader. Results are range-checked
 * and returned nodes first, then links, then subcatchments.
 */
namespace FendaVia.Influx.Swmm.Project.Report
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using FendaVia.Em2s;
    using FendaVia.Influx.Core;

    internal class ReportReader : IResultReader
    {
        public ReportReader()
        {
        }

        public IResult[] Read(string filename, DateTime start, DateTime end)
        {
            var lines = File.ReadAllLines(filename).ToList();

            // Any line whose trimmed text starts with "ERROR" is traced and thrown as an
            // ApplicationException before any result is parsed.
            var lineOfError = lines.FirstOrDefault(e => e.Trim().StartsWith("ERROR"));
            if (lineOfError != null)
            {
                SwmmModule.SwmmTraceSource.TraceError(SwmmResources.SwmmRunFailed, lineOfError);
                throw new ApplicationException(StringHelper.FormatCurrentCulture(SwmmResources.SwmmRunFailed, lineOfError));
            }

            var nodes = ExtractResults<NodeResult>(lines, "<<< Node");
            var links = ExtractResults<LinkResult>(lines, "<<< Link");
            var subcatchments = ExtractResults<SubcatchmentResult>(lines, "<<< Subcatchment");

            nodes.ForEach(e => e.CheckIntegrity(start, end));
            links.ForEach(e => e.CheckIntegrity(start, end));
            subcatchments.ForEach(e => e.CheckIntegrity(start, end));

            var result = new List<IResult>();
            result.AddRange(nodes);
            result.AddRange(links);
            result.AddRange(subcatchments);

            return result.ToArray();
        }

        private List<TResult> ExtractResults<TResult>(List<string> lines, string filter)
            where TResult : IResult
        {
            var result = new List<TResult>();
            // A header counts only where the filter text appears after the first character, e.g.
            // an indented "  <<< Node J1 >>>"; the match ignores case.
            foreach (var line in lines.Where(e => e.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) > 0))
            {
                // The element name is what remains after removing the filter and ">>>" and
                // trimming, e.g. "J1".
                var name = line.Replace(filter, string.Empty).Replace(">>>", string.Empty).Trim();
                var element = (TResult)Activator.CreateInstance(typeof(TResult), name);

                var lineResultIndex = lines.IndexOf(line);

                // The column names sit two lines below the header and are split on double spaces;
                // the names after the first four (five for subcatchments) are passed on as
                // pollutant or extra columns.
                var nameValues = lines[lineResultIndex + 2].Split(new[] { "  " }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Trim());

                var pollutants = nameValues.Skip(4).ToArray();
                if (typeof(TResult) == typeof(SubcatchmentResult))
                {
                    pollutants = nameValues.Skip(5).ToArray();
                }

                // Data rows start five lines below the header and run until the first blank line
                // or the end of the file; when the start lies past the end, the element is skipped
                // and not returned.
                var start = lineResultIndex + 5;
                if (start < 0 || start > lines.Count)
                {
                    continue; // no data
                }

                for (var lineToParseIndex = start; lineToParseIndex != lines.Count; lineToParseIndex++)
                {
                    var lineToParse = lines[lineToParseIndex];
                    if (string.IsNullOrWhiteSpace(lineToParse))
                    {
                        break; // without any data
                    }

                    if (element is SubcatchmentResult)
                    {
                        ReportLineReader.ProcessSubCatchmentLine(lineToParse, element as SubcatchmentResult, pollutants);
                    }
                    else if (element is LinkResult)
                    {
                        ReportLineReader.ProcessLinkLine(lineToParse, element as LinkResult, pollutants);
                    }
                    else if (element is NodeResult)
                    {
                        ReportLineReader.ProcessNodeLine(lineToParse, element as NodeResult, pollutants);
                    }
                }

                result.Add(element);
            }

            return result;
        }
    }
}
