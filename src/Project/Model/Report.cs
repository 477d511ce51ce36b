/*
 * Collects report-section lines verbatim, keeping only those whose text starts with INPUT,
 * CONTROLS, SUBCATCHMENTS, NODES or LINKS. Any other line is dropped without error.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using System.Collections.Generic;

    public class Report
    {
        public Report()
        {
            this.ReportDatas = new List<string>();
        }

        public List<string> ReportDatas { get; private set; }

        public void AddDatas(ProjectLine line)
        {
            // StartsWith is case-sensitive here, so "nodes ALL" is not kept.
            if (line.OriginalContent.StartsWith("INPUT") ||
                line.OriginalContent.StartsWith("CONTROLS") ||
                line.OriginalContent.StartsWith("SUBCATCHMENTS") ||
                line.OriginalContent.StartsWith("NODES") ||
                line.OriginalContent.StartsWith("LINKS"))
            {
                this.ReportDatas.Add(line.OriginalContent);
            }
        }
    }
}
