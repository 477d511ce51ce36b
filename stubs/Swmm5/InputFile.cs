// Stand-in for the EPA SWMM 5 engine (not in this repository): reading of the .inp input file.
using System.Globalization;

namespace Swmm5;

/// <summary>
/// Thrown when the input file (or a file it names) can't be read; the message is the engine's error line.
/// </summary>
internal sealed class InputException(string message) : Exception(message)
{
}

/// <summary>
/// A node of the network: junction, outfall, storage unit or flow divider.
/// </summary>
internal sealed class NodeItem
{
    /// <summary>Node type codes of the binary output file.</summary>
    public const int Junction = 0, Outfall = 1, Storage = 2, Divider = 3;

    public string Name { get; init; }

    public int Type { get; init; }

    public float Invert { get; init; }

    public float MaxDepth { get; init; }

    /// <summary>Initial depth in the project's length units.</summary>
    public double InitDepth { get; set; }
}

/// <summary>
/// A link of the network: conduit, pump, orifice, weir or outlet.
/// </summary>
internal sealed class LinkItem
{
    /// <summary>Link type codes of the binary output file.</summary>
    public const int Conduit = 0, Pump = 1, Orifice = 2, Weir = 3, Outlet = 4;

    public string Name { get; init; }

    public int Type { get; init; }

    public float Length { get; init; }

    public float InletOffset { get; init; }

    public float OutletOffset { get; init; }

    /// <summary>Initial flow in the project's flow units (conduits only).</summary>
    public double InitFlow { get; init; }
}

/// <summary>
/// A subcatchment, with what the hot start file layout depends on.
/// </summary>
internal sealed class SubcatchmentItem
{
    public string Name { get; init; }

    public float Area { get; init; }

    /// <summary>Name in column 9 of [SUBCATCHMENTS], when given.</summary>
    public string SnowPack { get; init; }

    /// <summary>Gets or sets a value indicating whether [GROUNDWATER] has a line for the subcatchment.</summary>
    public bool HasGroundwater { get; set; }

    /// <summary>Gets or sets a value indicating whether the subcatchment's snow pack is one of [SNOWPACKS].</summary>
    public bool HasSnowPack { get; set; }
}

/// <summary>
/// A pollutant and its concentration units code (0 MG/L, 1 UG/L, 2 #/L).
/// </summary>
internal sealed class PollutantItem
{
    public string Name { get; init; }

    public int Units { get; init; }
}

/// <summary>
/// The parts of a SWMM 5 input file the stand-in uses: options, dates, [FILES] hot start lines and
/// the objects of every node, link, subcatchment and pollutant section, in input order.
/// </summary>
internal sealed class InputFile
{
    /// <summary>Flow unit names in the order of their codes.</summary>
    public static readonly string[] FlowUnitNames = ["CFS", "GPM", "MGD", "CMS", "LPS", "MLD"];

    /// <summary>Flow units per cubic foot per second, by flow unit code.</summary>
    public static readonly double[] FlowPerCfs = [1.0, 448.831, 0.64632, 0.02832, 28.317, 2.4466];

    /// <summary>Metres per foot, for depths of metric projects.</summary>
    public const double MetersPerFoot = 0.3048;

    private static readonly string[] PollutantUnitNames = ["MG/L", "UG/L", "#/L"];

    private static readonly string[] DateFormats = ["M/d/yyyy", "M-d-yyyy", "MMM-d-yyyy", "yyyy-M-d"];

    public int FlowUnits { get; private set; }

    /// <summary>Gets a value indicating whether lengths are in metres (CMS, LPS, MLD) rather than feet.</summary>
    public bool IsMetric => FlowUnits >= 3;

    public DateTime StartDate { get; private set; }

    public DateTime EndDate { get; private set; }

    public DateTime ReportStart { get; private set; }

    public TimeSpan ReportStep { get; private set; } = TimeSpan.FromMinutes(15);

    public string UseHotStartFile { get; private set; }

    public string SaveHotStartFile { get; private set; }

    public int LandUseCount { get; private set; }

    public List<SubcatchmentItem> Subcatchments { get; } = [];

    public List<NodeItem> Nodes { get; } = [];

    public List<LinkItem> Links { get; } = [];

    public List<PollutantItem> Pollutants { get; } = [];

    /// <summary>
    /// Reporting dates: every report step from the start that falls within the report start and the end.
    /// </summary>
    public List<DateTime> ReportDates()
    {
        var dates = new List<DateTime>();
        for (var date = StartDate + ReportStep; date <= EndDate; date += ReportStep)
        {
            if (date >= ReportStart)
            {
                dates.Add(date);
            }
        }

        return dates;
    }

    /// <summary>
    /// Reads the input file; names of [FILES] are taken relative to its folder.
    /// </summary>
    public static InputFile Read(string path)
    {
        string[] lines;
        try
        {
            lines = File.ReadAllLines(path);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            throw new InputException($"ERROR 303: cannot open input file {path}: {e.Message}");
        }

        var input = new InputFile();
        var folder = Path.GetDirectoryName(Path.GetFullPath(path));
        var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var rainGages = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var groundwater = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var snowPacks = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var linkEnds = new List<(string Link, string From, string To, string Section)>();
        var gages = new List<(string Subcatchment, string Gage)>();
        var section = string.Empty;
        for (var i = 0; i < lines.Length; i++)
        {
            var tokens = Tokenize(lines[i]);
            if (tokens.Count == 0)
            {
                continue;
            }

            if (tokens[0].StartsWith('['))
            {
                section = tokens[0].Trim('[', ']').ToUpperInvariant();
                continue;
            }

            var at = $"at line {i + 1} of [{section}] section";
            switch (section)
            {
                case "OPTIONS":
                    Require(tokens, 2, at);
                    options[tokens[0]] = tokens[1];
                    break;
                case "FILES":
                    Require(tokens, 3, at);
                    if (tokens[1].Equals("HOTSTART", StringComparison.OrdinalIgnoreCase))
                    {
                        var file = Path.Combine(folder, tokens[2]);
                        if (tokens[0].Equals("USE", StringComparison.OrdinalIgnoreCase))
                        {
                            input.UseHotStartFile = file;
                        }
                        else if (tokens[0].Equals("SAVE", StringComparison.OrdinalIgnoreCase))
                        {
                            input.SaveHotStartFile = file;
                        }
                    }

                    break;
                case "RAINGAGES":
                    rainGages.Add(tokens[0]);
                    break;
                case "SUBCATCHMENTS":
                    Require(tokens, 4, at);
                    gages.Add((tokens[0], tokens[1]));
                    input.Subcatchments.Add(new SubcatchmentItem { Name = tokens[0], Area = Number(tokens[3], at), SnowPack = tokens.Count > 8 ? tokens[8] : null });
                    break;
                case "GROUNDWATER":
                    groundwater.Add(tokens[0]);
                    break;
                case "SNOWPACKS":
                    snowPacks.Add(tokens[0]);
                    break;
                case "LANDUSES":
                    input.LandUseCount++;
                    break;
                case "POLLUTANTS":
                    Require(tokens, 2, at);
                    var units = Array.FindIndex(PollutantUnitNames, u => u.Equals(tokens[1], StringComparison.OrdinalIgnoreCase));
                    if (units < 0)
                    {
                        throw new InputException($"ERROR 205: invalid keyword {tokens[1]} {at}");
                    }

                    input.Pollutants.Add(new PollutantItem { Name = tokens[0], Units = units });
                    break;
                case "JUNCTIONS":
                    Require(tokens, 2, at);
                    input.Nodes.Add(new NodeItem { Name = tokens[0], Type = NodeItem.Junction, Invert = Number(tokens[1], at), MaxDepth = Column(tokens, 2, at), InitDepth = Column(tokens, 3, at) });
                    break;
                case "OUTFALLS":
                    Require(tokens, 2, at);
                    input.Nodes.Add(new NodeItem { Name = tokens[0], Type = NodeItem.Outfall, Invert = Number(tokens[1], at) });
                    break;
                case "STORAGE":
                    Require(tokens, 4, at);
                    input.Nodes.Add(new NodeItem { Name = tokens[0], Type = NodeItem.Storage, Invert = Number(tokens[1], at), MaxDepth = Number(tokens[2], at), InitDepth = Number(tokens[3], at) });
                    break;
                case "DIVIDERS":
                    // Name Elevation DivertedLink Type Parameters... MaxDepth InitDepth SurchargeDepth PondedArea
                    Require(tokens, 8, at);
                    input.Nodes.Add(new NodeItem { Name = tokens[0], Type = NodeItem.Divider, Invert = Number(tokens[1], at), MaxDepth = Number(tokens[^4], at), InitDepth = Number(tokens[^3], at) });
                    break;
                case "CONDUITS":
                    Require(tokens, 5, at);
                    linkEnds.Add((tokens[0], tokens[1], tokens[2], section));
                    input.Links.Add(new LinkItem { Name = tokens[0], Type = LinkItem.Conduit, Length = Number(tokens[3], at), InletOffset = Column(tokens, 5, at), OutletOffset = Column(tokens, 6, at), InitFlow = Column(tokens, 7, at) });
                    break;
                case "PUMPS":
                case "ORIFICES":
                case "WEIRS":
                case "OUTLETS":
                    Require(tokens, 3, at);
                    linkEnds.Add((tokens[0], tokens[1], tokens[2], section));
                    var type = section switch { "PUMPS" => LinkItem.Pump, "ORIFICES" => LinkItem.Orifice, "WEIRS" => LinkItem.Weir, _ => LinkItem.Outlet };
                    input.Links.Add(new LinkItem { Name = tokens[0], Type = type });
                    break;
            }
        }

        input.ReadOptions(options);
        var nodeNames = input.Nodes.Select(n => n.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var (link, from, to, linkSection) in linkEnds)
        {
            foreach (var node in new[] { from, to }.Where(n => !nodeNames.Contains(n)))
            {
                throw new InputException($"ERROR 209: undefined object {node} for link {link} in [{linkSection}] section");
            }
        }

        foreach (var (subcatchment, gage) in gages.Where(g => !rainGages.Contains(g.Gage)))
        {
            throw new InputException($"ERROR 209: undefined object {gage} for subcatchment {subcatchment} in [SUBCATCHMENTS] section");
        }

        foreach (var subcatchment in input.Subcatchments)
        {
            subcatchment.HasGroundwater = groundwater.Contains(subcatchment.Name);
            subcatchment.HasSnowPack = subcatchment.SnowPack != null && snowPacks.Contains(subcatchment.SnowPack);
        }

        return input;
    }

    private void ReadOptions(Dictionary<string, string> options)
    {
        if (options.TryGetValue("FLOW_UNITS", out var flowUnits))
        {
            FlowUnits = Array.FindIndex(FlowUnitNames, u => u.Equals(flowUnits, StringComparison.OrdinalIgnoreCase));
            if (FlowUnits < 0)
            {
                throw new InputException($"ERROR 205: invalid keyword {flowUnits} in [OPTIONS] section");
            }
        }

        var startDate = Date(options, "START_DATE", new DateTime(2004, 1, 1));
        StartDate = startDate + Clock(options, "START_TIME", TimeSpan.Zero);
        EndDate = Date(options, "END_DATE", startDate) + Clock(options, "END_TIME", TimeSpan.Zero);
        ReportStart = Date(options, "REPORT_START_DATE", startDate) + Clock(options, "REPORT_START_TIME", StartDate - startDate);
        ReportStep = Clock(options, "REPORT_STEP", ReportStep);
        if (EndDate <= StartDate)
        {
            throw new InputException("ERROR 200: simulation end date does not come after its start date in [OPTIONS] section");
        }

        if (ReportStep <= TimeSpan.Zero)
        {
            throw new InputException("ERROR 211: invalid number REPORT_STEP in [OPTIONS] section");
        }
    }

    private static DateTime Date(Dictionary<string, string> options, string key, DateTime byDefault)
    {
        if (!options.TryGetValue(key, out var text))
        {
            return byDefault;
        }

        if (!DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
        {
            throw new InputException($"ERROR 203: invalid date {text} for {key} in [OPTIONS] section");
        }

        return date;
    }

    /// <summary>
    /// A time of day or a duration: H:MM, H:MM:SS or decimal hours.
    /// </summary>
    private static TimeSpan Clock(Dictionary<string, string> options, string key, TimeSpan byDefault)
    {
        if (!options.TryGetValue(key, out var text))
        {
            return byDefault;
        }

        if (text.Contains(':') && TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var time))
        {
            return time;
        }

        if (!text.Contains(':') && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var hours))
        {
            return TimeSpan.FromHours(hours);
        }

        throw new InputException($"ERROR 204: invalid time {text} for {key} in [OPTIONS] section");
    }

    private static void Require(List<string> tokens, int count, string at)
    {
        if (tokens.Count < count)
        {
            throw new InputException($"ERROR 201: too few items {at}");
        }
    }

    private static float Column(List<string> tokens, int index, string at)
    {
        return tokens.Count > index ? Number(tokens[index], at) : 0f;
    }

    /// <summary>
    /// A number; "*" (a value left to the engine, as conduit offsets may be) reads as 0.
    /// </summary>
    private static float Number(string text, string at)
    {
        if (text == "*")
        {
            return 0f;
        }

        if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
        {
            throw new InputException($"ERROR 211: invalid number {text} {at}");
        }

        return value;
    }

    /// <summary>
    /// Splits a line into items: white space separates them, double quotes group one, ';' starts a comment.
    /// </summary>
    private static List<string> Tokenize(string line)
    {
        var tokens = new List<string>();
        var current = new System.Text.StringBuilder();
        var quoted = false;
        var inToken = false;
        foreach (var c in line)
        {
            if (c == '"')
            {
                quoted = !quoted;
                inToken = true;
            }
            else if (!quoted && c == ';')
            {
                break;
            }
            else if (!quoted && char.IsWhiteSpace(c))
            {
                if (inToken)
                {
                    tokens.Add(current.ToString());
                    current.Clear();
                    inToken = false;
                }
            }
            else
            {
                current.Append(c);
                inToken = true;
            }
        }

        if (inToken)
        {
            tokens.Add(current.ToString());
        }

        return tokens;
    }
}
