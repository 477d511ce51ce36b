/*
 * Serializes a SwmmProject to its input file, replacing the file's content with a [TITLE] section
 * followed by each other section whose property is non-null, in a fixed order. Most sections go
 * through WriteSection, which prints each element's ToString() on its own line. Control rules are
 * built as one string grouped under three tags. Time series are either written inline or exported
 * to one file each in a folder, with only their references left in the main file. The title's
 * quality link is written only if the quality file already exists, so QualityWriter must save
 * first for the link to appear.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FendaVia.Influx.Swmm.Project.Model;

namespace FendaVia.Influx.Swmm.Project
{
    internal static class ProjectWriter
    {
        /// <summary>
        /// Must stay identical to the tags ProjectSection.ProcessRules expects, since it rejects a
        /// control section without exactly these three.
        /// </summary>
        private const string StartTagRule = ";;###RULE";
        private const string PumpRuleGroup = ";;###RULE_PUMP_GROUP";
        private const string DynamicRuleGroup = ";;###RULE_DYNAMIC";
        private const string LocalRuleGroup = ";;###RULE_LOCAL";

        /// <summary>
        /// Writes the time series inline in the input file.
        /// </summary>
        public static void SaveToFile(SwmmProject project)
        {
            SaveToFile(project, null);
        }

        public static void SaveToFile(SwmmProject project, string serieFolder)
        {
            using (var sw = new StreamWriter(System.IO.File.Open(project.InputFile, FileMode.Create), Encoding.Default))
            {
                WriteTitleSection(sw, project);

                if (project.Options != null)
                    WriteSection(sw, "OPTIONS", project.Options.GetContent());

                if (project.Report != null)
                    WriteSection(sw, "REPORT", project.Report.ReportDatas.Select(u => SwmmParser.FormatParameters(u)));

                if (project.Files != null)
                    WriteSection(sw, "FILES", project.Files.Select(u => SwmmParser.FormatParameters(u)));

                if (project.Temperature != null)
                    WriteSection(sw, "TEMPERATURE", project.Temperature.Values.Select(u => SwmmParser.FormatParameters(u)));

                if (project.Evaporation != null)
                    WriteSection(sw, "EVAPORATION", project.Evaporation.Values.Select(u => SwmmParser.FormatParameters(u)));

                if (project.RainGauges != null)
                    WriteSection(sw, "RAINGAGES", project.RainGauges);

                if (project.Subcatchments != null)
                    WriteSection(sw, "SUBCATCHMENTS", project.Subcatchments);

                if (project.SubAreas != null)
                    WriteSection(sw, "SUBAREAS", project.SubAreas);

                if (project.Infiltrations != null)
                    WriteSection(sw, "INFILTRATION", project.Infiltrations);

                // Nodes and links live in mixed lists, and OfType splits them by runtime type.
                // Each subtype header is written even when no element of that type exists, which
                // gives an empty section.
                if (project.ProjectNodes != null)
                {
                    WriteSection(sw, "JUNCTIONS", project.ProjectNodes.OfType<Junction>());
                    WriteSection(sw, "OUTFALLS", project.ProjectNodes.OfType<Outfall>());
                    WriteSection(sw, "DIVIDERS", project.ProjectNodes.OfType<Divider>());
                    WriteSection(sw, "STORAGE", project.ProjectNodes.OfType<Storage>());
                }

                if (project.ProjectLinks != null)
                {
                    WriteSection(sw, "CONDUITS", project.ProjectLinks.OfType<Conduit>());
                    WriteSection(sw, "PUMPS", project.ProjectLinks.OfType<Pump>());
                    WriteSection(sw, "ORIFICES", project.ProjectLinks.OfType<Orifice>());
                    WriteSection(sw, "WEIRS", project.ProjectLinks.OfType<Weir>());
                    WriteSection(sw, "OUTLETS", project.ProjectLinks.OfType<Outlet>());
                }

                if (project.XSections != null)
                    WriteSection(sw, "XSECTIONS", project.XSections);

                if (project.Losses != null)
                    WriteSection(sw, "LOSSES", project.Losses);

                // Each transect yields an array of lines, printed in turn with a blank line after
                // each transect.
                if (project.Transects != null)
                    WriteSection(sw, "TRANSECTS", project.Transects.Select(u => u.GetTransectAsStringArray()), true, true);

                if (project.ControlRules != null)
                {
                    // WriteRuleSection already ends with a blank line; WriteLine adds one more
                    // line break after it.
                    string ruleStr = WriteRuleSection(project.ControlRules.ToList());
                    sw.WriteLine(ruleStr);
                }

                if (project.Pollutant != null)
                    WriteSection(sw, "POLLUTANTS", project.Pollutant);

                if (project.Inflows != null)
                    WriteSection(sw, "INFLOWS", project.Inflows);

                if (project.DWFs != null)
                    WriteSection(sw, "DWF", project.DWFs);

                // Each pattern is one element followed by a blank line.
                if (project.Patterns != null)
                    WriteSection(sw, "PATTERNS", project.Patterns, false, true);

                if (project.Curves != null)
                    WriteSection(sw, "CURVES", project.Curves.Select(u => u.GetCurveDataAsArray()), true, true);

                if (project.TimeSeries != null)
                {
                    // With a folder, each series not of type FILE is exported to its own file. The
                    // section then lists every FileReference, including those of FILE series,
                    // which are not exported.
                    if (!string.IsNullOrWhiteSpace(serieFolder))
                    {
                        WriteTimeSerieToFiles(project.TimeSeries.Where(u => u.Type != TimeSerie.TSType.FILE), serieFolder);
                        // The references are listed after WriteTimeSerieToFiles gives a missing one
                        // its default name, so new references are in this listing.
                        WriteSection(sw, "TIMESERIES", project.TimeSeries.Select(u => u.FileReference), false, true);
                    }
                    else
                    {
                        // Without a folder, each series' lines are written inline, with a blank
                        // line between series.
                        WriteSection(sw, "TIMESERIES", project.TimeSeries.Select(u => u.GetDatasForFileIntegration()), true, true);
                    }
                }

                if (project.Coordinates != null)
                    WriteSection(sw, "COORDINATES", project.Coordinates);

                if (project.Vertices != null)
                    WriteSection(sw, "VERTICES", project.Vertices);

                if (project.LandUses != null)
                    WriteSection(sw, "LANDUSE", project.LandUses);

                if (project.BuildUps != null)
                    WriteSection(sw, "BUILDUP", project.BuildUps);

                if (project.Coverages != null)
                    WriteSection(sw, "COVERAGE", project.Coverages);

                if (project.WashOffs != null)
                    WriteSection(sw, "WASHOFF", project.WashOffs);

                if (project.SnowPacks != null)
                    WriteSection(sw, "SNOWPACKS", project.SnowPacks);

                if (project.Treatments != null)
                    WriteSection(sw, "TREATMENT", project.Treatments);

                if (project.Tags != null)
                    WriteSection(sw, "TAGS", project.Tags);
            }
        }

        /// <summary>
        /// Always writes the [TITLE] header and a trailing blank line, even when Title is null.
        /// </summary>
        private static void WriteTitleSection(StreamWriter sw, SwmmProject project)
        {
            sw.WriteLine("[TITLE]");
            if (project.Title != null)
            {
                if (!string.IsNullOrWhiteSpace(project.Title.OriginalLine))
                    sw.WriteLine(project.Title.OriginalLine);

                // The link depends on the quality file existing on disk at the moment of saving.
                if (!string.IsNullOrWhiteSpace(project.QualityFile) && System.IO.File.Exists(project.QualityFile))
                {
                    string qualityLink = project.Title.GetQualityLink();
                    sw.WriteLine(qualityLink);
                }
            }
            sw.WriteLine(string.Empty);
        }

        /// <summary>
        /// Writes "[sectionName]", then each element through WriteLine(object), that is, its
        /// ToString(). A null list yields only the header and the blank line. With islistOfList
        /// each element is cast to IEnumerable and its items are printed one per line, so a
        /// non-enumerable element throws InvalidCastException.
        /// </summary>
        private static void WriteSection(StreamWriter writer, string sectionName, IEnumerable list, bool islistOfList = false, bool spaceEachElement = false)
        {
            writer.WriteLine("[{0}]", sectionName);
            if (list != null)
            {
                foreach (var element in list)
                {
                    if (islistOfList)
                    {
                        foreach (var obj in (IEnumerable)element)
                        {
                            writer.WriteLine(obj);
                        }

                        if (spaceEachElement)
                            writer.WriteLine(string.Empty);
                    }
                    else
                    {
                        writer.WriteLine(element);
                        if (spaceEachElement)
                            writer.WriteLine(string.Empty);
                    }
                }
            }
            writer.WriteLine(string.Empty);
        }

        /// <summary>
        /// Writes the three tags in Pump, Dynamic, Local order even for an empty group, so the
        /// output passes the three-tag check in ProcessRules. Within a group, rules follow
        /// OrderPosition. A rule of any other type is not written.
        /// </summary>
        private static string WriteRuleSection(List<ControlRule> list)
        {
            var rule = new StringBuilder();
            rule.AppendLine("[CONTROLS]");
            if (list != null)
            {
                WriteRule(rule, list.Where(e => e.RuleType == ControlRule.ControlRuleType.Pump).OrderBy(e => e.OrderPosition), PumpRuleGroup);
                WriteRule(rule, list.Where(e => e.RuleType == ControlRule.ControlRuleType.Dynamic).OrderBy(e => e.OrderPosition), DynamicRuleGroup);
                WriteRule(rule, list.Where(e => e.RuleType == ControlRule.ControlRuleType.Local).OrderBy(e => e.OrderPosition), LocalRuleGroup);
            }
            rule.AppendLine();
            return rule.ToString();
        }

        private static void WriteRule(StringBuilder builder, IEnumerable<ControlRule> rules, string tag)
        {
            builder.AppendLine(tag);
            foreach (var rule in rules)
            {
                // Each rule is written as its condition lines verbatim, RULE header included,
                // followed by a blank line.
                foreach (var condition in rule.Conditions)
                    builder.AppendLine(condition);
                builder.AppendLine();
            }
        }

        /// <summary>
        /// Changes the series themselves: one without a FileReference gets "{NameId}.dat" and keeps
        /// it on the project object. For example, NameId "TS1" gives "TS1.dat" inside serieFolder.
        /// </summary>
        private static void WriteTimeSerieToFiles(IEnumerable<TimeSerie> timeSeries, string serieFolder)
        {
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(serieFolder);

            foreach (var serie in timeSeries)
            {
                if (serie.FileReference == null)
                    serie.FileReference = new TimeserieFileReference { FileName = string.Format("{0}.dat", serie.NameId), NameId = serie.NameId };

                var filePath = Path.Combine(serieFolder, serie.FileReference.FileName);
                if (System.IO.File.Exists(filePath))
                    System.IO.File.Delete(filePath);
                System.IO.File.WriteAllLines(filePath, serie.GetDatasForFileExport());
            }
        }
    }
}
