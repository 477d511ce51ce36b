/*
 * Parses a project text into a SwmmProject by splitting it into lines and passing the same line
 * array to one reader per kind of section. Each reader gets the parsed lines of a named section
 * from ProjectSection.Process and builds model objects from them, mostly through Activator with a
 * constructor that takes a parsed line or a list of lines. The order of the steps matters. Options
 * are read before infiltration because the infiltration mode comes from the INFILTRATION option.
 * Nodes and links are collected before coordinates and vertices, which attach themselves to those
 * objects by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FendaVia.Influx.Swmm.Project.Model;

namespace FendaVia.Influx.Swmm.Project
{
    /// <summary>
    /// read different section of the project
    /// </summary>
    internal static class ProjectReader
    {
        public static SwmmProject Read(string filename)
        {
            // A missing file fails early with a FileNotFoundException whose message is the path,
            // and the existing file is decoded with the system default encoding.
            if (!System.IO.File.Exists(filename))
                throw new FileNotFoundException(filename);
            return Read(System.IO.File.ReadAllLines(filename, Encoding.Default));
        }

        public static SwmmProject Read(byte[] content)
        {
            // Split uses the first matching separator in the array, so listing "\r\n" first makes
            // "a\r\nb" give two lines rather than three. StringSplitOptions.None keeps blank
            // lines, so line positions match the original text.
            return Read(Encoding.Default.GetString(content).Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None).ToArray());
        }

        private static SwmmProject Read(string[] content)
        {
            var p = new SwmmProject() {Title = ProjectReader.ReadTitle(content), Options = ProjectReader.ReadOptions(content), Files = ProjectReader.ReadFiles(content), Report = ProjectReader.ReadReportSection(content)};
            // Must follow ReadOptions, since the mode used to parse every infiltration line comes
            // from the INFILTRATION option value.
            var mode = InfiltrationModeParser.Parse(p.Options.GetProperty("INFILTRATION"));
            p.Infiltrations = ProjectReader.ReadInfiltration(content, mode);
            p.Temperature = ProjectReader.ReadTemperature(content);
            p.Evaporation = ProjectReader.ReadEvaporation(content);
            var nodes = new List<Node>();
            // Nodes are collected in a fixed order (junctions, outfalls, storages, dividers), and
            // any null entries are dropped before the list is stored.
            nodes.AddRange(ProjectReader.ReadNodes<Junction>(content));
            nodes.AddRange(ProjectReader.ReadNodes<Outfall>(content));
            nodes.AddRange(ProjectReader.ReadNodes<Storage>(content));
            nodes.AddRange(ProjectReader.ReadNodes<Divider>(content));
            p.ProjectNodes = nodes.Where(e => e != null).ToList();
            var links = new List<Link>();
            links.AddRange(ProjectReader.ReadLinks<Conduit>(content));
            links.AddRange(ProjectReader.ReadLinks<Weir>(content));
            links.AddRange(ProjectReader.ReadLinks<Pump>(content));
            links.AddRange(ProjectReader.ReadLinks<Orifice>(content));
            links.AddRange(ProjectReader.ReadLinks<Outlet>(content));
            p.ProjectLinks = links.Where(e => e != null).ToList();
            // Time series, patterns and curves are built from all the lines sharing a name, not
            // from one object per line.
            p.TimeSeries = ProjectReader.ReadSeries<TimeSerie>(content).ToList();
            p.Patterns = ProjectReader.ReadSeries<Pattern>(content).ToList();
            p.Curves = ProjectReader.ReadSeries<Curve>(content).ToList();
            p.Inflows = ProjectReader.ReadSimpleSection<Inflow>("INFLOWS", content).ToList();
            p.Pollutant = ProjectReader.ReadSimpleSection<Pollutant>("POLLUTANTS", content);
            p.DWFs = ProjectReader.ReadSimpleSection<DWF>("DWF", content).ToList();
            p.Subcatchments = ProjectReader.ReadSimpleSection<Subcatchment>("SUBCATCHMENTS", content);
            p.SubAreas = ProjectReader.ReadSimpleSection<SubArea>("SUBAREAS", content);
            p.Losses = ProjectReader.ReadSimpleSection<Losses>("LOSSES", content);
            p.XSections = ProjectReader.ReadSimpleSection<XSection>("XSECTIONS", content);
            p.RainGauges = ProjectReader.ReadSimpleSection<RainGauge>("RAINGAGES", content).ToList();
            p.BuildUps = ProjectReader.ReadSimpleSection<BuildUp>("BUILDUP", content, false).ToList();
            p.Coverages = ProjectReader.ReadSimpleSection<Coverage>("COVERAGES", content, false).ToList();
            p.LandUses = ProjectReader.ReadSimpleSection<LandUse>("LANDUSES", content).ToList();
            p.WashOffs = ProjectReader.ReadSimpleSection<WashOff>("WASHOFF", content, false).ToList();
            p.SnowPacks = ProjectReader.ReadSimpleSection<SnowPack>("SNOWPACKS", content);
            p.Treatments = ProjectReader.ReadSimpleSection<Treatment>("TREATMENT", content);
            p.ControlRules = ProjectReader.ReadControlRules(content);
            p.Transects = ProjectReader.ReadTransect(content).ToArray();
            // Must run after ProjectNodes is set, because each coordinate is matched to a node by
            // name. Likewise, vertices need ProjectLinks.
            p.Coordinates = ProjectReader.ReadCoordinates(p.ProjectNodes, content).ToArray();
            p.Vertices = ProjectReader.ReadVertices(p.ProjectLinks, content);
            p.Tags = ProjectReader.ReadSimpleSection<SwmmTag>("TAGS", content);
            return p;
        }

        internal static Title ReadTitle(string[] content)
        {
            // Only the first parsed line of the TITLE section is used. An empty section passes
            // null to the Title constructor.
            return new Title(ProjectSection.Process(content, "TITLE", false).FirstOrDefault());
        }


        internal static Options ReadOptions(string[] content)
        {
            var options = new Options();
            // Each option line supplies its first property as the key and its second as the value,
            // so a line with fewer than two properties throws IndexOutOfRangeException.
            foreach (var d in ProjectSection.Process(content, "OPTIONS", false))
                options.AddProperty(d.Properties[0], d.Properties[1]);
            // Runs only after every option has been added, so the flow unit is identified from the
            // complete option set.
            options.IdentifyFlowUnit();
            return options;
        }

        internal static Model.Temperature ReadTemperature(string[] content)
        {
            return new Temperature(ProjectSection.Process(content, "TEMPERATURE", false));
        }

        internal static Model.Evaporation ReadEvaporation(string[] content)
        {
            return new Evaporation(ProjectSection.Process(content, "EVAPORATION", false));
        }

        internal static List<Model.File> ReadFiles(string[] content)
        {
            var files = new List<Model.File>();
            foreach (var d in ProjectSection.Process(content, "FILES", false))
                files.Add(new Model.File(d));
            return files;
        }


        internal static Model.Report ReadReportSection(string[] content)
        {
            var report = new Model.Report();
            foreach (var d in ProjectSection.Process(content, "REPORT", false))
                report.AddDatas(d);
            return report;
        }

        internal static List<T> ReadNodes<T>(string[] content) where T : Node
        {
            var nodes = new List<T>();
            // This throwaway instance, built with the parameterless constructor, is used only to
            // get the section tag name. T therefore needs both that constructor and one that
            // accepts a parsed line.
            var t = Activator.CreateInstance<T>();
            foreach (var l in ProjectSection.Process(content, t.TagName))
            {
                // Activator picks the constructor that matches the line's runtime type and throws
                // MissingMethodException if none exists. An exception thrown by the constructor
                // surfaces wrapped in a TargetInvocationException.
                var node = (T)Activator.CreateInstance(typeof(T), l);
                nodes.Add(node);
            }
            return nodes;
        }

        internal static List<T> ReadLinks<T>(string[] content) where T : Link
        {
            var links = new List<T>();
            var t = Activator.CreateInstance<T>();
            foreach (var l in ProjectSection.Process(content, t.TagName))
            {
                var link = (T)Activator.CreateInstance(typeof(T), l);
                links.Add(link);
            }
            return links;
        }

        internal static List<T> ReadSeries<T>(string[] content) where T : BaseSerie
        {
            var items = new List<T>();
            var t = Activator.CreateInstance<T>();
            // GroupBy keys on the line name, so the lines "TS1 a", "TS2 b", "TS1 c" give two
            // groups: TS1 with two lines and TS2 with one. The lines inside a group keep their
            // file order.
            var serieLines = ProjectSection.Process(content, t.TagName).GroupBy(e => e.Name).ToDictionary(s => s.Key, s => s.ToList());
            foreach (var s in serieLines)
            {
                var serie = (T)Activator.CreateInstance(typeof(T), s.Value);
                items.Add(serie);
            }
            return items;
        }

        /// <summary>
        /// Shortcut for the common case where the section's lines start with an object name
        /// (hasName true).
        /// </summary>
        internal static T[] ReadSimpleSection<T>(string section, string[] content)
        {
            return ProjectReader.ReadSimpleSection<T>(section, content, true);
        }

        /// <summary>
        /// The hasName flag is passed unchanged to ProjectSection.Process, and each resulting line
        /// becomes one T through its line-taking constructor.
        /// </summary>
        internal static T[] ReadSimpleSection<T>(string section, string[] content, bool hasName)
        {
            var items = new List<T>();
            foreach (var l in ProjectSection.Process(content, section, hasName))
            {
                var item = (T)Activator.CreateInstance(typeof(T), l);
                items.Add(item);
            }
            return items.ToArray();
        }

        internal static ControlRule[] ReadControlRules(string[] content)
        {
            var controls = new List<ControlRule>();
            // ProcessRules already yields ControlRule objects, so they are only copied into an
            // array here.
            foreach (var control in ProjectSection.ProcessRules(content, "CONTROLS"))
                controls.Add(control);
            return controls.ToArray();
        }

        internal static Infiltration[] ReadInfiltration(string[] content, InfiltrationMode mode)
        {
            var items = new List<Infiltration>();
            // Every line is parsed with the same mode, which was chosen once from the options.
            foreach (var l in ProjectSection.Process(content, "INFILTRATION"))
            {
                var infiltration = new Infiltration(l, mode);
                items.Add(infiltration);
            }
            return items.ToArray();
        }

        internal static Transect[] ReadTransect(string[] content)
        {
            var transects = new List<Transect>();
            var lines = ProjectSection.Process(content, "TRANSECTS");
            var linesForTransect = new List<ProjectLine>();
            foreach (var line in lines)
            {
                // A case-insensitive "NC" line opens a new transect. Trace NC, X1, GR, NC, X1: the
                // first NC finds the buffer empty and adds nothing. The second NC closes a
                // transect of NC, X1, GR, and the last NC, X1 group is added after the loop.
                if (String.Compare("NC", line.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (linesForTransect.Count > 0)
                        transects.Add(new Transect(linesForTransect));
                    // The buffer is emptied and then the NC line is added to it, so the NC line
                    // becomes the first line of the next transect.
                    linesForTransect.Clear();
                }
                linesForTransect.Add(line);
            }
            if (linesForTransect.Count > 0)
                transects.Add(new Transect(linesForTransect));
            return transects.ToArray();
        }        

        internal static List<Coordinates> ReadCoordinates(List<Node> nodes, string[] content)
        {
            var projectCoords = ProjectSection.Process(content, "COORDINATES");
            var coords = new List<Coordinates>();
            foreach (var coordinate in projectCoords)
            {
                // Names are compared with ordinal, case-sensitive equality, and the first matching
                // node wins. Coordinates with no matching node are skipped and do not appear in
                // the result. Each coordinate scans the whole node list.
                var node = nodes.FirstOrDefault(n => n.NameId == coordinate.Name);
                if (node != null)
                {
                    var nc = new Coordinates(coordinate);
                    // If a node appears twice, the later coordinate replaces the node's
                    // Coordinates, but both coordinates stay in the returned list.
                    node.Coordinates = nc;
                    coords.Add(nc);
                }
            }
            return coords;
        }

        internal static Coordinates[] ReadVertices(List<Link> links, string[] content)
        {
            var projectCoords = ProjectSection.Process(content, "VERTICES");
            var coords = new List<Coordinates>();
            foreach (var vertice in projectCoords)
            {
                // A link can have many vertex lines, so each match is appended to link.Vertices in
                // file order rather than replacing earlier ones.
                var link = links.FirstOrDefault(n => n.NameId == vertice.Name);
                if (link != null)
                {
                    var lc = new Coordinates(vertice);
                    link.Vertices.Add(lc);
                    coords.Add(lc);
                }
            }
            return coords.ToArray();
        }
    }
}
