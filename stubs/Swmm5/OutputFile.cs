// Stand-in for the EPA SWMM 5 engine (not in this repository): the SWMM 5.1 binary output file.
namespace Swmm5;

/// <summary>
/// Binary output file: header (magic number, version, flow units, counts), the ids, the pollutant units,
/// the input properties, the reported variable codes, the start date and the report step, one record per
/// reporting period (date, then the subcatchment, node, link and system values), and the footer
/// (section offsets, number of periods, error code, magic number).
/// </summary>
internal static class OutputFile
{
    private const int MagicNumber = 516114522;
    private const int Version = 51015;

    // Variable counts of SWMM 5.1: subcatchment, node and link results before the pollutant ones, and system results.
    private const int SubcatchmentVariables = 8;
    private const int NodeVariables = 6;
    private const int LinkVariables = 5;
    private const int SystemVariables = 15;

    /// <summary>
    /// Writes the output file for the given reporting dates.
    /// </summary>
    public static void Write(InputFile input, IReadOnlyList<DateTime> dates, string path)
    {
        using var writer = new BinaryWriter(File.Create(path));
        var pollutants = input.Pollutants.Count;
        writer.Write(MagicNumber);
        writer.Write(Version);
        writer.Write(input.FlowUnits);
        writer.Write(input.Subcatchments.Count);
        writer.Write(input.Nodes.Count);
        writer.Write(input.Links.Count);
        writer.Write(pollutants);

        var idStart = (int)writer.BaseStream.Position;
        var ids = input.Subcatchments.Select(s => s.Name)
            .Concat(input.Nodes.Select(n => n.Name))
            .Concat(input.Links.Select(l => l.Name))
            .Concat(input.Pollutants.Select(p => p.Name));
        foreach (var id in ids)
        {
            writer.Write(id.Length);
            writer.Write(id.ToCharArray());
        }

        foreach (var pollutant in input.Pollutants)
        {
            writer.Write(pollutant.Units);
        }

        var inputStart = (int)writer.BaseStream.Position;
        WriteCodes(writer, 1); // area
        foreach (var subcatchment in input.Subcatchments)
        {
            writer.Write(subcatchment.Area);
        }

        WriteCodes(writer, 0, 2, 3); // type, invert, max depth
        foreach (var node in input.Nodes)
        {
            writer.Write(node.Type);
            writer.Write(node.Invert);
            writer.Write(node.MaxDepth);
        }

        WriteCodes(writer, 0, 4, 4, 3, 5); // type, inlet offset, outlet offset, max depth, length
        foreach (var link in input.Links)
        {
            writer.Write(link.Type);
            writer.Write(link.InletOffset);
            writer.Write(link.OutletOffset);
            writer.Write(0f);
            writer.Write(link.Length);
        }

        WriteCodes(writer, Enumerable.Range(0, SubcatchmentVariables + pollutants).ToArray());
        WriteCodes(writer, Enumerable.Range(0, NodeVariables + pollutants).ToArray());
        WriteCodes(writer, Enumerable.Range(0, LinkVariables + pollutants).ToArray());
        WriteCodes(writer, Enumerable.Range(0, SystemVariables).ToArray());
        writer.Write(input.StartDate.ToOADate());
        writer.Write((int)input.ReportStep.TotalSeconds);

        var outputStart = (int)writer.BaseStream.Position;
        foreach (var date in dates)
        {
            writer.Write(date.ToOADate());
            foreach (var subcatchment in input.Subcatchments)
            {
                WriteRecord(writer, SubcatchmentVariables + pollutants);
            }

            foreach (var node in input.Nodes)
            {
                WriteRecord(writer, NodeVariables + pollutants, node.InitDepth);
            }

            foreach (var link in input.Links)
            {
                WriteRecord(writer, LinkVariables + pollutants, link.InitFlow);
            }

            WriteRecord(writer, SystemVariables);
        }

        writer.Write(idStart);
        writer.Write(inputStart);
        writer.Write(outputStart);
        writer.Write(dates.Count);
        writer.Write(0); // error code
        writer.Write(MagicNumber);
    }

    /// <summary>
    /// Writes a count followed by that many codes.
    /// </summary>
    private static void WriteCodes(BinaryWriter writer, params int[] codes)
    {
        writer.Write(codes.Length);
        foreach (var code in codes)
        {
            writer.Write(code);
        }
    }

    /// <summary>
    /// Writes one element's values of a period: the first one (node depth, link flow) and zeros.
    /// </summary>
    private static void WriteRecord(BinaryWriter writer, int count, double first = 0)
    {
        writer.Write((float)first);
        for (var i = 1; i < count; i++)
        {
            writer.Write(0f);
        }
    }
}
