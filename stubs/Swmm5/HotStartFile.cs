// Stand-in for the EPA SWMM 5 engine (not in this repository): the SWMM5-HOTSTART4 hot start file.
using System.Text;

namespace Swmm5;

/// <summary>
/// Hot start file layout: the stamp "SWMM5-HOTSTART4"; six Int32 (subcatchments, land uses, nodes, links,
/// pollutants, flow units); per subcatchment the runoff state in doubles (3 ponded depths and the runoff,
/// 6 infiltration values, 4 groundwater values when it has groundwater, 15 snow pack values when it has a
/// snow pack, and with pollutants: runoff quality and ponded quality per pollutant, then per land use the
/// buildup per pollutant and the last sweeping time); per node in floats the depth (feet), the lateral flow
/// (cfs), the residence time for a storage unit and the quality per pollutant; per link in floats the flow
/// (cfs), the depth (feet), the setting and the quality per pollutant.
/// </summary>
internal static class HotStartFile
{
    private const string FileStamp = "SWMM5-HOTSTART4";

    /// <summary>
    /// Sets the initial depth of every node from a hot start file written for the same network.
    /// </summary>
    public static void ReadNodeDepths(InputFile input, string path)
    {
        try
        {
            using var reader = new BinaryReader(File.OpenRead(path));
            if (Encoding.ASCII.GetString(reader.ReadBytes(FileStamp.Length)) != FileStamp)
            {
                throw new InputException($"ERROR 321: hot start file {path} is not a {FileStamp} file");
            }

            var subcatchments = reader.ReadInt32();
            var landUses = reader.ReadInt32();
            var nodes = reader.ReadInt32();
            var links = reader.ReadInt32();
            var pollutants = reader.ReadInt32();
            reader.ReadInt32();
            if (subcatchments != input.Subcatchments.Count || nodes != input.Nodes.Count || links != input.Links.Count || pollutants != input.Pollutants.Count)
            {
                throw new InputException($"ERROR 322: hot start file {path} does not match the current project");
            }

            foreach (var subcatchment in input.Subcatchments)
            {
                reader.BaseStream.Seek(8L * RunoffValueCount(subcatchment, pollutants, landUses), SeekOrigin.Current);
            }

            var toProjectLength = input.IsMetric ? InputFile.MetersPerFoot : 1.0;
            foreach (var node in input.Nodes)
            {
                node.InitDepth = reader.ReadSingle() * toProjectLength;
                var skipped = 1 + (node.Type == NodeItem.Storage ? 1 : 0) + pollutants;
                reader.BaseStream.Seek(4L * skipped, SeekOrigin.Current);
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            throw new InputException($"ERROR 321: cannot read hot start file {path}: {e.Message}");
        }
    }

    /// <summary>
    /// Writes the state at the end of the run: node depths and conduit flows as reported, everything else 0
    /// (link settings fully open).
    /// </summary>
    public static void Write(InputFile input, string path)
    {
        using var writer = new BinaryWriter(File.Create(path));
        var pollutants = input.Pollutants.Count;
        writer.Write(Encoding.ASCII.GetBytes(FileStamp));
        writer.Write(input.Subcatchments.Count);
        writer.Write(input.LandUseCount);
        writer.Write(input.Nodes.Count);
        writer.Write(input.Links.Count);
        writer.Write(pollutants);
        writer.Write(input.FlowUnits);
        foreach (var subcatchment in input.Subcatchments)
        {
            for (var i = 0; i < RunoffValueCount(subcatchment, pollutants, input.LandUseCount); i++)
            {
                writer.Write(0.0);
            }
        }

        var toFeet = input.IsMetric ? 1.0 / InputFile.MetersPerFoot : 1.0;
        foreach (var node in input.Nodes)
        {
            writer.Write((float)(node.InitDepth * toFeet));
            writer.Write(0f);
            if (node.Type == NodeItem.Storage)
            {
                writer.Write(0f);
            }

            for (var i = 0; i < pollutants; i++)
            {
                writer.Write(0f);
            }
        }

        foreach (var link in input.Links)
        {
            writer.Write((float)(link.InitFlow / InputFile.FlowPerCfs[input.FlowUnits]));
            writer.Write(0f);
            writer.Write(1f);
            for (var i = 0; i < pollutants; i++)
            {
                writer.Write(0f);
            }
        }
    }

    private static int RunoffValueCount(SubcatchmentItem subcatchment, int pollutants, int landUses)
    {
        return 4 + 6
            + (subcatchment.HasGroundwater ? 4 : 0)
            + (subcatchment.HasSnowPack ? 15 : 0)
            + (pollutants > 0 ? (2 * pollutants) + (landUses * (pollutants + 1)) : 0);
    }
}
