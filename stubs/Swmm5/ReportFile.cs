// Stand-in for the EPA SWMM 5 engine (not in this repository): the text report file.
using System.Globalization;

namespace Swmm5;

/// <summary>
/// Text report: a banner, the analysis options, then one time series table per node, link and subcatchment.
/// A table is the line "  &lt;&lt;&lt; Node|Link|Subcatchment name &gt;&gt;&gt;", a rule, two heading lines (names
/// separated by at least two spaces, pollutant names last), a rule, one line per period ("MM/dd/yyyy HH:mm:ss"
/// then the values) and a blank line. Node columns: inflow, flooding, depth, head; link columns: flow,
/// velocity, depth, capacity; subcatchment columns: precipitation, losses, runoff; then the pollutants.
/// </summary>
internal static class ReportFile
{
    private const string Rule = "  ______________________________________________________________________________";

    private static readonly string[] PollutantUnitNames = ["MG/L", "UG/L", "#/L"];

    /// <summary>
    /// Writes the report of a run for the given reporting dates.
    /// </summary>
    public static void Write(InputFile input, IReadOnlyList<DateTime> dates, string path)
    {
        var flow = InputFile.FlowUnitNames[input.FlowUnits];
        var length = input.IsMetric ? "meters" : "feet";
        var pollutantNames = string.Concat(input.Pollutants.Select(p => Column(p.Name)));
        var pollutantUnits = string.Concat(input.Pollutants.Select(p => Column(PollutantUnitNames[p.Units])));
        var pollutantZeros = string.Concat(input.Pollutants.Select(_ => Value(0)));

        using var writer = new StreamWriter(path);
        writer.WriteLine();
        writer.WriteLine("  EPA STORM WATER MANAGEMENT MODEL - VERSION 5.1 (stand-in: no hydraulics computed)");
        writer.WriteLine("  ---------------------------------------------------------------------------------");
        writer.WriteLine();
        writer.WriteLine("  ****************");
        writer.WriteLine("  Analysis Options");
        writer.WriteLine("  ****************");
        writer.WriteLine($"  Flow Units ............... {flow}");
        writer.WriteLine($"  Starting Date ............ {Stamp(input.StartDate)}");
        writer.WriteLine($"  Ending Date .............. {Stamp(input.EndDate)}");
        writer.WriteLine($"  Report Time Step ......... {input.ReportStep:hh\\:mm\\:ss}");
        writer.WriteLine();

        foreach (var node in input.Nodes)
        {
            WriteTable(
                writer,
                $"Node {node.Name}",
                "                           Inflow  Flooding     Depth      Head" + pollutantNames,
                $"  Date        Time      {Column(flow)}{Column(flow)}{Column(length)}{Column(length)}{pollutantUnits}",
                dates,
                Value(0) + Value(0) + Value(node.InitDepth) + Value(0) + pollutantZeros);
        }

        foreach (var link in input.Links)
        {
            WriteTable(
                writer,
                $"Link {link.Name}",
                "                             Flow  Velocity     Depth  Capacity" + pollutantNames,
                $"  Date        Time      {Column(flow)}{Column(input.IsMetric ? "m/sec" : "ft/sec")}{Column(length)}{Column("Setting")}{pollutantUnits}",
                dates,
                Value(link.InitFlow) + Value(0) + Value(0) + Value(0) + pollutantZeros);
        }

        foreach (var subcatchment in input.Subcatchments)
        {
            WriteTable(
                writer,
                $"Subcatchment {subcatchment.Name}",
                "  Date        Time        Precip.    Losses    Runoff" + pollutantNames,
                $"                      {Column(input.IsMetric ? "mm/hr" : "in/hr")}{Column(input.IsMetric ? "mm/hr" : "in/hr")}{Column(flow)}{pollutantUnits}",
                dates,
                Value(0) + Value(0) + Value(0) + pollutantZeros);
        }

        writer.WriteLine($"  Analysis ended on:  {DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture)}");
    }

    /// <summary>
    /// Writes an error line where the report would be, as the engine does when it stops on an error.
    /// </summary>
    public static void WriteError(string path, string message)
    {
        File.WriteAllLines(path, ["", "  EPA STORM WATER MANAGEMENT MODEL - VERSION 5.1 (stand-in: no hydraulics computed)", "", "  " + message]);
    }

    private static void WriteTable(StreamWriter writer, string title, string names, string units, IReadOnlyList<DateTime> dates, string values)
    {
        writer.WriteLine($"  <<< {title} >>>");
        writer.WriteLine(Rule);
        writer.WriteLine(names);
        writer.WriteLine(units);
        writer.WriteLine(Rule);
        foreach (var date in dates)
        {
            writer.WriteLine($"  {Stamp(date)}{values}");
        }

        writer.WriteLine();
    }

    private static string Stamp(DateTime date)
    {
        return date.ToString("MM/dd/yyyy  HH:mm:ss", CultureInfo.InvariantCulture);
    }

    private static string Column(string text)
    {
        return "  " + text.PadLeft(8);
    }

    private static string Value(double value)
    {
        return "  " + value.ToString("0.000", CultureInfo.InvariantCulture).PadLeft(8);
    }
}
