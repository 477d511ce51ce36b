/*
 * Reads a SWMM input text with ProjectReader, writes it back with ProjectWriter to a temporary
 * Model.inp, and compares the data lines of chosen sections with spacing normalized. It then
 * checks the parsed control rule, nodes and links. The input contains every node and link family
 * together with files, evaporation, dry-weather flow and vertices.
 */
using FendaVia.Influx.Swmm.Project;
using FendaVia.Influx.Swmm.Project.Model;
using Xunit;

namespace FendaVia.Influx.Swmm.Tests.Project;

/// <summary>
/// The legacy project layer reads an input file into its records and writes them back line for line.
/// </summary>
public class ProjectRoundTripTests
{
    private const string Input = """
        [TITLE]
        Round trip

        [OPTIONS]
        FLOW_UNITS CMS
        INFILTRATION HORTON

        [FILES]
        USE HOTSTART "input.hsf"
        SAVE HOTSTART "output.hsf"

        [EVAPORATION]
        CONSTANT 0.0
        DRY_ONLY NO

        [RAINGAGES]
        G1 INTENSITY 0:05 1.0 TIMESERIES TS1

        [SUBCATCHMENTS]
        S1 G1 J1 1.5 25 100 0.5 0

        [INFILTRATION]
        S1 3 0.5 4 7 0

        [JUNCTIONS]
        J1 10 3 0.5 0 0
        J2 9 3 0 0 0

        [OUTFALLS]
        O1 8 FREE NO
        O2 7.5 FIXED 8.2 YES

        [DIVIDERS]
        D1 9.5 C2 CUTOFF 0.2 2 0 0 0

        [STORAGE]
        ST1 8.5 4 1 TABULAR SC1 0 0
        ST2 8 3 0 FUNCTIONAL 10 0.5 100 0 0

        [CONDUITS]
        C1 J1 J2 100 0.013 0 0 0 0
        C2 D1 O1 80 0.013 0 0 0 0

        [PUMPS]
        P1 ST1 J2 PC1 ON 1.5 0.5

        [ORIFICES]
        OR1 J2 O1 SIDE 0 0.65 NO 0

        [WEIRS]
        W1 ST2 O2 TRANSVERSE 1 3.33 NO 0 0 YES

        [OUTLETS]
        OL1 ST1 O1 0.5 TABULAR/DEPTH RC1 NO

        [XSECTIONS]
        C1 CIRCULAR 1 0 0 0 1
        C2 CIRCULAR 1 0 0 0 1

        [CONTROLS]
        ;;###RULE_PUMP_GROUP
        RULE R1
        IF NODE ST1 DEPTH > 2
        THEN PUMP P1 STATUS = ON
        PRIORITY 1
        ;;###RULE_LOCAL
        ;;###RULE_DYNAMIC

        [POLLUTANTS]
        TSS MG/L 0 0 0 0 NO * 0 0 0

        [DWF]
        J1 FLOW 0.01 "PAT1" "" "" ""
        J1 TSS 100 "" "" "" ""

        [COORDINATES]
        J1 100 200
        J2 150 200
        O1 200 200

        [VERTICES]
        C1 120 210
        """;

    [Fact]
    public void ReadAndWriteGivesBackTheSectionLines()
    {
        // A trailing newline is appended before reading, since the input text itself ends without
        // one.
        var project = ProjectReader.Read(System.Text.Encoding.UTF8.GetBytes(Input + Environment.NewLine));
        // The writer saves to the project's InputFile, so that path is pointed into a fresh
        // temporary directory.
        project.InputFile = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Model.inp");

        ProjectWriter.SaveToFile(project);

        var written = System.IO.File.ReadAllLines(project.InputFile);
        // Only these sections are compared line by line; TITLE, OPTIONS, CONTROLS and the rest are
        // checked another way or not at all.
        foreach (var section in new[] { "FILES", "EVAPORATION", "INFILTRATION", "JUNCTIONS", "OUTFALLS", "DIVIDERS", "STORAGE", "PUMPS", "WEIRS", "OUTLETS", "DWF", "COORDINATES", "VERTICES" })
        {
            // The input is split on '\n' only, so a line may keep a trailing carriage return,
            // which SectionLines trims away.
            Assert.Equal(SectionLines(Input.Split('\n'), section), SectionLines(written, section));
        }

        var rule = Assert.Single(project.ControlRules);
        Assert.Equal("R1", rule.NameId);
        Assert.Contains("IF NODE ST1 DEPTH > 2", written);
        // Nodes come back grouped as junctions, outfalls, storage, then dividers, so D1 ends up
        // after ST2 although the file lists DIVIDERS before STORAGE.
        Assert.Equal(new[] { "J1", "J2", "O1", "O2", "ST1", "ST2", "D1" }, project.ProjectNodes.Select(n => n.NameId));
        Assert.Equal(100, project.ProjectNodes[0].Coordinates.Longitude);
        // Links come back as conduits, weirs, pumps, orifices and outlets, although the file lists
        // pumps and orifices before weirs.
        Assert.Equal(new[] { "C1", "C2", "W1", "P1", "OR1", "OL1" }, project.ProjectLinks.Select(l => l.NameId));
    }

    /// <summary>
    /// Takes the lines after the section header up to the next header, drops blank and ';' lines,
    /// and collapses whitespace runs so the writer's column alignment is ignored; "J1   10  3"
    /// becomes "J1 10 3". A missing section yields an empty array.
    /// </summary>
    private static string[] SectionLines(IEnumerable<string> lines, string section)
    {
        return lines.Select(l => l.Trim())
            .SkipWhile(l => l != "[" + section + "]").Skip(1)
            .TakeWhile(l => !l.StartsWith('['))
            .Where(l => l.Length > 0 && !l.StartsWith(';'))
            .Select(l => string.Join(" ", l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)))
            .ToArray();
    }
}
