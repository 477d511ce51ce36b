/*
 * Zips files in memory into an AssetConnectorContext, passes it to SwmmModel.SynchronizeAsync and
 * applies the result through TestRuntime. The first test checks several things: the stored INP
 * text and extra files, node elevations, projected coordinates and link inverts, pollutant
 * settings merged with existing ones, and branches built from the PROFILES section. It also checks
 * that a re-import with tabs and CRLF line endings changes nothing. The second test checks that a
 * package without an INP or with two of them throws. It also checks that wrong flow units and a
 * missing pollutant section are logged as errors and leave the model untouched.
 */
using System.IO.Compression;
using System.Text;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration.Services;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Swmm.Entities;
using Lordetro.Em2s.Configuration.Services;
using Xunit;

namespace FendaVia.Influx.Swmm.Tests;

/// <summary>
/// The platform's asset connector synchronises a SwmmModel from an uploaded SWMM package (J2).
/// </summary>
public class SwmmModelSynchronizationTests
{
    /// <summary>
    /// With LINK_OFFSETS DEPTH, C1 runs from J1 at invert 10 to J2 at invert 9 plus offset 0.2,
    /// giving the expected inverts 10.0 and 9.2. J1's ground of 13 is its invert 10 plus its depth
    /// 3.
    /// </summary>
    private const string Inp = """
        [TITLE]
        Two junctions, an outfall and a catchment

        [OPTIONS]
        FLOW_UNITS CMS
        LINK_OFFSETS DEPTH

        [RAINGAGES]
        RG1 INTENSITY 0:05 1.0 TIMESERIES Rain

        [SUBCATCHMENTS]
        S1 RG1 J1 1.5 25 100 0.5 0

        [POLLUTANTS]
        TSS MG/L 0 0 0 0 0 NO * 0 0
        Lead UG/L 0 0 0 0 0 NO * 0 0

        [JUNCTIONS]
        J1 10 3 0 0 0
        J2 9 2 0 0 0

        [OUTFALLS]
        O1 8 FREE NO

        [CONDUITS]
        C1 J1 J2 100 0.013 0 0.2 0 0
        C2 J2 O1 50 0.013 0 0 0 0

        [WEIRS]
        W1 J2 O1 TRANSVERSE 0.5 1.8

        [XSECTIONS]
        C1 CIRCULAR 1 0 0 0 1
        C2 CIRCULAR 1.5 0 0 0 1

        [TIMESERIES]
        Rain 01/01/2024 00:00 5

        [PROFILES]
        "Main" C1 C2
        "Side" W1

        [COORDINATES]
        J1 500000 5000000
        J2 500100 5000000
        O1 500200 5000000

        [POLYGONS]
        S1 499900 5000100
        S1 500000 5000100
        """;

    [Fact]
    public async Task SynchronizeImportsThePackageIntoTheModel()
    {
        // Easting 500000 in UTM zone 31N lies on the zone's central meridian at 3°E, which is why
        // J1 is expected at longitude 3.0.
        var projection = new ProjectionSystem { Name = "WGS 84 / UTM 31N", EpsgCode = 32631 };
        var model = new SwmmModel { Name = "Network", Projection = projection };
        // TSS keeps its disabled flag, Old is dropped because the INP does not list it, and Lead
        // is added as enabled.
        model.Pollutants.Add(new PollutantSetting { Name = "TSS", IsEnabled = false });
        model.Pollutants.Add(new PollutantSetting { Name = "Old", IsEnabled = true });
        // This branch is matched to the "Main" profile by ExternalId, so its outdated link list is
        // expected to be replaced by C1 and C2.
        var main = new SwmmBranch { Name = "Main", ExternalId = "Main", Parent = model, LinksConfiguration = ["C9"] };
        var runtime = TestRuntime.Start(projection, model, main);

        var result = await model.SynchronizeAsync(Package(("network.inp", Inp), ("inflow.dat", "01/01/2024 00:00 0.5")));
        runtime.ApplySynchronizationResult(result);

        Assert.Empty(result.LogEntries);
        Assert.Equal(new EntityBase[] { main, model }, result.UpdatedEntities);
        // The TIMESERIES section is stripped from the stored INP text, while PROFILES is kept.
        Assert.DoesNotContain("[TIMESERIES]", model.InpFileContent);
        Assert.Contains("[PROFILES]", model.InpFileContent);
        var file = Assert.Single(model.AdditionalModelFiles);
        // Non-INP files are stored as Base64 of their UTF-8 bytes.
        Assert.Equal(("inflow.dat", "01/01/2024 00:00 0.5"), (file.FileName, Encoding.UTF8.GetString(Convert.FromBase64String(file.FileContent))));

        var structure = model.ModelStructure;
        // The outfall O1 is imported with the Boundary node type.
        Assert.Equal(new[] { ("J1", NodeType.Junction, 13.0), ("J2", NodeType.Junction, 11.0), ("O1", NodeType.Boundary, 9.5) },
            structure.GetAllNodes().Select(n => (n.Id, n.Type, n.GroundElevation)));
        var j1 = structure.GetAllNodes().First().Location;
        Assert.Equal(3.0, j1.Longitude, 6);
        Assert.Equal(45.15348, j1.Latitude, 4);
        Assert.True(structure.GetAllNodes().Last().Location.Longitude > 3.002);
        // Links come back with the weir first, then the conduits. W1's upstream invert of 9.5 is
        // J2's invert 9 plus its offset 0.5.
        Assert.Equal(new[] { ("W1", LinkType.Weir, 9.5, 8.0), ("C1", LinkType.Conduit, 10.0, 9.2), ("C2", LinkType.Conduit, 9.0, 8.0) },
            structure.GetAllLinks().Select(l => (l.Id, l.Type, l.UpstreamInvert, l.DownstreamInvert)));
        Assert.Equal(100, structure.GetAllLinks().Single(l => l.Id == "C1").Length);
        var catchment = Assert.Single(structure.GetAllCatchments());
        Assert.Equal("S1", catchment.Id);
        Assert.Equal(2, catchment.Polygon.Count);
        // The polygon vertex at easting 500000 is projected the same way as J1 and lands on the
        // same longitude.
        Assert.Equal(catchment.Polygon[1].Longitude, j1.Longitude, 9);

        Assert.Equal(new[] { ("TSS", false), ("Lead", true) }, model.Pollutants.Select(p => (p.Name, p.IsEnabled)));
        Assert.Equal(new[] { "TSS", "Lead" }, model.NodePollutantSettings.Select(s => s.PollutantName));
        Assert.Equal(new[] { "TSS", "Lead" }, model.SubCatchmentPollutantSettings.Select(s => s.PollutantName));
        Assert.DoesNotContain(model.LinkPollutantSettings, s => s.IsPollutantsConcentrationEnabled);

        Assert.Equal(new[] { "C1", "C2" }, main.LinksConfiguration);
        var side = Assert.IsType<SwmmBranch>(Assert.Single(result.AddedEntities));
        Assert.Equal(("Side", model), (side.ExternalId, side.Parent));
        Assert.Equal(new[] { "W1" }, side.LinksConfiguration);
        Assert.Contains(side, runtime.EntityStore.Entities);

        // Only whitespace and line endings differ from the first import, so pollutants, catchments
        // and branches are expected unchanged.
        var aligned = Inp.Replace("S1 RG1 J1", "S1\tRG1\tJ1").Replace("Lead UG/L", "Lead\tUG/L").ReplaceLineEndings("\r\n");
        runtime.ApplySynchronizationResult(await model.SynchronizeAsync(Package(("network.inp", aligned))));

        Assert.Equal(new[] { ("TSS", false), ("Lead", true) }, model.Pollutants.Select(p => (p.Name, p.IsEnabled)));
        Assert.Equal("S1", Assert.Single(model.ModelStructure.GetAllCatchments()).Id);
        Assert.Equal(new[] { "W1" }, side.LinksConfiguration);
    }

    [Fact]
    public async Task RefusedPackagesAreReported()
    {
        var projection = new ProjectionSystem { Name = "WGS 84" };
        var model = new SwmmModel { Name = "Network", Projection = projection, InpFileContent = "previous" };
        TestRuntime.Start(projection, model);

        await Assert.ThrowsAsync<NotSupportedException>(() => model.SynchronizeAsync(Package(("inflow.dat", "0"))));
        // The second INP sits in a subfolder with an upper-case extension and is still counted, so
        // the package holds two definitions.
        await Assert.ThrowsAsync<NotSupportedException>(() => model.SynchronizeAsync(Package(("a.inp", Inp), ("b/B.INP", Inp))));

        // Switching to CFS units and renaming the pollutant section triggers both checks, and both
        // are expected to be reported together.
        var notCms = Inp.Replace("FLOW_UNITS CMS", "FLOW_UNITS CFS").Replace("[POLLUTANTS]", "[LOSSES]");
        var result = await model.SynchronizeAsync(Package(("network.inp", notCms)));

        Assert.Equal(new[] { SwmmResources.ErrorINPFlowUnitsMustBeCMS, SwmmResources.ErrorINPPollutantsNotSet }, result.LogEntries.Select(e => e.Message.ToString()));
        Assert.All(result.LogEntries, e => Assert.Equal(Severity.Error, e.Severity));
        // A refused INP replaces neither the stored text nor the pollutant list.
        Assert.Equal("previous", model.InpFileContent);
        Assert.Empty(model.Pollutants);
    }

    private static AssetConnectorContext Package(params (string Name, string Content)[] files)
    {
        using var stream = new MemoryStream();
        // The archive is disposed before ToArray so that the zip's central directory is written
        // into the stream.
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            foreach (var (name, content) in files)
            {
                // Each writer is disposed before the next entry is created, because an archive in
                // Create mode allows only one open entry at a time.
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write(content);
            }
        }

        return new AssetConnectorContext { AssetConnectorFileContent = stream.ToArray() };
    }
}
