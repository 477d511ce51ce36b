/*
 * Drives the SWMM asset-connector import of hydraulic and hydrologic models from zip packages
 * built in memory. A first import adds every entity family, and a changed file then updates and
 * deletes entities. Files may end on any section, while unknown record values, time series and a
 * missing projection are refused. Node and link filter files limit the import. StartHydraulic
 * gives a runtime holding a model in WGS 84, and Synchronize runs the model's import and applies
 * its result to that runtime, where Entity looks entities up.
 */
using System.IO.Compression;
using FendaVia.Em2s;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Hosting;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Swmm.Entities;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Hierarchy;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FendaVia.Influx.Swmm.Tests;

/// <summary>
/// The platform's asset connector updates a legacy SWMM model from a zipped <c>.inp</c> (J9).
/// </summary>
public class SwmmLegacyImportTests
{
    /// <summary>
    /// This network is also imported as a hydrologic model, which takes only the sub-catchment, the
    /// pollutant and the wet and dry steps from it.
    /// </summary>
    private const string Network = """
        [OPTIONS]
        FLOW_UNITS CMS
        WET_STEP 00:05:00
        DRY_STEP 01:00:00

        [SUBCATCHMENTS]
        S1 G1 J1 1.5 25 100 0.5 0

        [POLLUTANTS]
        TSS MG/L 0 0 0 0 NO * 0 0 0

        [JUNCTIONS]
        J1 10 3 0.5 0 0
        J2 9 3 0 0 0

        [OUTFALLS]
        O1 8 FREE NO
        O2 7.5 FIXED 8.2 YES

        [STORAGE]
        ST1 8.5 4 1 TABULAR SC1 0 0
        ST2 8 3 0 FUNCTIONAL 10 0.5 100 0 0

        [DIVIDERS]
        D1 9.5 C2 CUTOFF 0.2 2 0 0 0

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
        C2 IRREGULAR T1 0 0 0 1

        [TRANSECTS]
        NC 0.015 0.015 0.015
        X1 T1 3 0 4 0 0 0 0 0
        GR 2 0 0 2 2 4

        [CONTROLS]
        ;;###RULE_PUMP_GROUP
        RULE R1
        IF NODE ST1 DEPTH > 2
        THEN PUMP P1 STATUS = ON
        ;;###RULE_LOCAL
        RULE R2
        IF NODE J2 DEPTH > 1
        THEN ORIFICE OR1 SETTING = 0.5
        ;;###RULE_DYNAMIC

        [CURVES]
        SC1 STORAGE 0 10
        SC1 4 20

        [PATTERNS]
        PAT1 DAILY 1 1 1 1 1 1 1
        PAT2 WEEKEND 1 1 1 1
        PAT2 1 1 1 1 1
        PAT2 1 1 1 1 1
        PAT2 1 1 1 1 1
        PAT2 1 1 1 1 2

        [COORDINATES]
        J1 100 200
        J2 150 200
        O1 200 200
        O2 200 150
        ST1 150 250
        ST2 150 150
        D1 175 200


        """;

    [Fact]
    public async Task ImportAddsEveryFamilyThenAChangedFileUpdatesAndDeletes()
    {
        var (runtime, model) = StartHydraulic();

        var first = await Synchronize(runtime, model, Package(("network.inp", Network)));

        // Added entities are grouped by family, not listed in file order: patterns, curves,
        // transects, rules, cross-sections, sub-catchments, pollutants, nodes, then links. C1 and
        // C2 appear twice, once as cross-sections and once as conduits.
        Assert.Equal(
            new[] { "PAT1", "PAT2", "SC1", "T1", "R1", "R2", "C1", "C2", "S1", "TSS", "J1", "J2", "O1", "O2", "ST1", "ST2", "D1", "C1", "C2", "OR1", "P1", "W1", "OL1" },
            first.AddedEntities.Select(e => e.Name));
        Assert.Equal(
            new[] { typeof(Pattern), typeof(Curve), typeof(Transect), typeof(RulePumpGroup), typeof(RuleLocal), typeof(XSection), typeof(Subcatchment), typeof(Entities.Pollutant), typeof(Junction), typeof(Outfall), typeof(StorageUnit), typeof(Divider), typeof(Conduit), typeof(Orifice), typeof(Pump), typeof(SwmmWeir), typeof(Outlet) },
            first.AddedEntities.Select(e => e.GetType()).Distinct());
        // On a first import only the model itself is updated, and it stores the raw file text.
        Assert.Equal(new EntityBase[] { model }, first.UpdatedEntities);
        Assert.Equal(Network, System.Text.Encoding.UTF8.GetString(model.FileContent));
        var c1 = Entity<Conduit>(runtime, "C1");
        Assert.Equal(("J1", "J2", "C1"), (c1.UpstreamNode.Name, c1.DownstreamNode.Name, c1.Section.Name));
        // Of the divider's CUTOFF record, only the cutoff flow 0.2 is kept as a parameter.
        Assert.Equal(new[] { 0.2 }, Entity<Divider>(runtime, "D1").DividerParams);
        // The transect keeps its three lines NC, X1 and GR.
        Assert.Equal(3, Entity<Transect>(runtime, "T1").Values.Count);
        // PAT2's WEEKEND factors run over five lines, 4 + 5 + 5 + 5 + 5 = 24 values, the last
        // being 2.
        Assert.Equal(Enumerable.Repeat(1.0, 23).Append(2), Entity<Pattern>(runtime, "PAT2").Values);
        var j2 = Entity<Junction>(runtime, "J2");
        // Coordinates go through the model's projection; here J2's 150 and 200 are converted.
        var expected = model.Projection.ConvertToWgs(150, 200);
        Assert.Equal((expected.Latitude, expected.Longitude), (j2.Location.Latitude, j2.Location.Longitude));

        // The edits change J1's invert from 10 to 10.5, C1's length from 100 to 120 and one GR
        // transect value. They also remove OL1, PAT1 and rule R2.
        var changed = Network.Replace("J1 10 3", "J1 10.5 3").Replace("C1 J1 J2 100", "C1 J1 J2 120")
            .Replace("OL1 ST1 O1 0.5 TABULAR/DEPTH RC1 NO", string.Empty).Replace("PAT1 DAILY 1 1 1 1 1 1 1", string.Empty)
            .Replace("RULE R2\nIF NODE J2 DEPTH > 1\nTHEN ORIFICE OR1 SETTING = 0.5\n", string.Empty).Replace("GR 2 0 0 2 2 4", "GR 2 0 0 3 2 4");
        var second = await Synchronize(runtime, model, Package(("network.inp", changed)));

        Assert.Empty(second.AddedEntities);
        Assert.Contains(second.UpdatedEntities, e => e is Junction { Name: "J1", InvertElevation: 10.5 });
        Assert.Contains(second.UpdatedEntities, e => e is Conduit { Name: "C1", Length: 120 });
        Assert.Contains(second.UpdatedEntities, e => e is Transect { Name: "T1" } t && t.Values.Contains("GR 2 0 0 3 2 4"));
        // J2 is unchanged, so it is not reported as updated.
        Assert.DoesNotContain(j2, second.UpdatedEntities);
        // Deletions are listed as pattern, rule, then link, and the deleted entities leave the
        // store.
        Assert.Equal(new[] { "PAT1", "R2", "OL1" }, second.DeletedEntities.Select(e => e.Name));
        Assert.DoesNotContain(runtime.EntityStore.Entities, e => second.DeletedEntities.Contains(e));
    }

    [Fact]
    public async Task FilesEndingOnAnySectionAndConduitsWithoutMaxFlowImport()
    {
        // The file ends on COORDINATES followed by a blank line, and conduit P10 has only eight
        // fields, without a max-flow value.
        const string Tank = """
            [OPTIONS]
            FLOW_UNITS CMS

            [JUNCTIONS]
            N1 10 3 0 0 0

            [OUTFALLS]
            EXIT 8 FREE NO

            [STORAGE]
            TANK 8.5 4 1 FUNCTIONAL 10 0.5 100 0 0

            [CONDUITS]
            P10 N1 TANK 150 0.013 0 0 0.15

            [ORIFICES]
            OR9 TANK EXIT SIDE 0 0.65 NO 0

            [COORDINATES]
            N1 100 200
            TANK 150 200
            EXIT 200 200

            """;
        // CONTROLS ends the file with no blank line after it, and its markers come in another
        // order than in the network: dynamic before local.
        const string Controls = "\n[CONTROLS]\n;;###RULE_PUMP_GROUP\n;;###RULE_DYNAMIC\n;;###RULE_LOCAL\nRULE R1\nIF NODE TANK DEPTH > 2\nTHEN ORIFICE OR9 SETTING = 0.5\n";

        // Each text gets a fresh runtime; the one left after the loop belongs to the last text,
        // the one with controls.
        ModuleRuntime runtime = null;
        // The three texts end on COORDINATES, on an empty TAGS header, and on CONTROLS.
        foreach (var text in new[] { Tank, Tank + "\n[TAGS]", Tank + Controls })
        {
            (runtime, var model) = StartHydraulic();

            await Synchronize(runtime, model, Package(("network.inp", text)));

            var exit = model.Projection.ConvertToWgs(200, 200);
            Assert.Equal((exit.Latitude, exit.Longitude), (Entity<Outfall>(runtime, "EXIT").Location.Latitude, Entity<Outfall>(runtime, "EXIT").Location.Longitude));
            // The eighth field of the conduit record is read as its initial flow.
            Assert.Equal(0.15, Entity<Conduit>(runtime, "P10").InitFlow);
        }

        Assert.Single(runtime.EntityStore.GetEntities<RuleLocal>(), e => e.Name == "R1");
    }

    [Fact]
    public async Task RecordsWithValuesThatSwmmDoesNotKnowAreRefused()
    {
        // Each pair replaces a valid record with an unknown outfall type, an unknown weir shape,
        // or a junction with one field too many.
        foreach (var (line, unknown) in new[] { ("O1 8 FREE NO", "O1 8 SOMETIMES NO"), ("W1 ST2 O2 TRANSVERSE", "W1 ST2 O2 ROUND"), ("J1 10 3 0.5 0 0", "J1 10 3 0.5 0 0 11") })
        {
            var (runtime, model) = StartHydraulic();

            var refused = await Assert.ThrowsAsync<NotSupportedException>(() => Synchronize(runtime, model, Package(("network.inp", Network.Replace(line, unknown)))));

            // The message starts with NoUpdated formatted with an empty argument, and no node has
            // been stored.
            Assert.StartsWith(string.Format(SwmmResources.NoUpdated, string.Empty), refused.Message);
            Assert.Empty(runtime.EntityStore.GetEntities<NodeSwmm>());
        }
    }

    [Fact]
    public async Task NodeAndLinkFiltersLimitTheImportAndAreThenRequired()
    {
        var (runtime, model) = StartHydraulic();

        // node.csv lists O2 and link.csv lists C1. The added nodes are C1's ends J1 and J2 plus
        // O2, only C1's cross-section is added, and the sub-catchment is imported anyway.
        var result = await Synchronize(runtime, model, Package(("network.inp", Network), ("node.csv", "O2"), ("link.csv", "C1")));

        Assert.Equal(new[] { "J1", "J2", "O2" }, result.AddedEntities.OfType<NodeSwmm>().Select(e => e.Name));
        Assert.Equal(new[] { "C1" }, result.AddedEntities.OfType<LinkSwmm>().Select(e => e.Name));
        Assert.Equal(new[] { "C1" }, result.AddedEntities.OfType<XSection>().Select(e => e.Name));
        Assert.Contains(result.AddedEntities, e => e is Subcatchment);
        Assert.True(model.FilterApplied);

        // Once a filter has been applied, a package without node.csv and link.csv is refused.
        var refused = await Assert.ThrowsAsync<NotSupportedException>(() => Synchronize(runtime, model, Package(("network.inp", Network))));
        Assert.Equal(SwmmResources.FiltersNotFound, refused.Message);
    }

    [Fact]
    public async Task HydrologicImportTakesCatchmentsPollutantsAndSteps()
    {
        var model = new SwmmHydrologicModel { Name = "Catchments" };
        var runtime = TestRuntime.Start(model);

        var result = await model.SynchronizeAsync(new AssetConnectorContext { AssetConnectorFileContent = Package(("network.inp", Network)) });

        Assert.Equal(new[] { "S1", "TSS" }, result.AddedEntities.Select(e => e.Name));
        Assert.Equal("J1", Assert.IsType<Subcatchment>(result.AddedEntities[0]).NodeId);
        // The steps come from WET_STEP 00:05:00 and DRY_STEP 01:00:00 in OPTIONS.
        Assert.Equal((TimeSpan.FromMinutes(5), TimeSpan.FromHours(1)), (model.WetStep, model.DryStep));
        Assert.Equal(new EntityBase[] { model }, result.UpdatedEntities);
        Assert.NotNull(model.FileContent);
    }

    [Fact]
    public async Task ModelWithoutProjectionOrFileWithTimeSeriesIsRefused()
    {
        var (runtime, model) = StartHydraulic();
        // A TIMESERIES section is appended after the network's trailing blank lines.
        var withSeries = Package(("network.inp", Network + "[TIMESERIES]\nTS1 0:00 1.0\n\n"));

        // The import service is created by type from the static table filled at module start and
        // called through Update, so its messages can be read on the context.
        var import = (IConfigurationImport)ActivatorUtilities.CreateInstance(runtime.Services, EntityApplicationModuleInitializationContextExtension.ImportServices["Swmm"]);
        var context = new ImportContext(runtime.Services.GetRequiredService<IConfigurationApplication>());
        var series = Assert.Throws<NotSupportedException>(() => import.Update(context, model.Id, withSeries));
        Assert.Contains(SwmmResources.ImportTimeSerieForbidden, series.Message);
        // The refusal is both thrown and recorded among the context's messages.
        Assert.Contains(SwmmResources.ImportTimeSerieForbidden, context.Messages);

        var hydrologic = new SwmmHydrologicModel { Name = "Catchments" };
        TestRuntime.Start(hydrologic);
        var hydrologicSeries = await Assert.ThrowsAsync<NotSupportedException>(() => hydrologic.SynchronizeAsync(new AssetConnectorContext { AssetConnectorFileContent = withSeries }));
        Assert.Contains(SwmmResources.ImportTimeSerieForbidden, hydrologicSeries.Message);

        // With the projection cleared, the hydraulic import is refused even for the valid file.
        model.Projection = null;
        var projection = await Assert.ThrowsAsync<NotSupportedException>(() => Synchronize(runtime, model, Package(("network.inp", Network))));
        Assert.Contains(SwmmResources.ProjectionRequired, projection.Message);
    }

    private static (ModuleRuntime Runtime, SwmmHydraulicModel Model) StartHydraulic()
    {
        var projection = new ProjectionSystem { Name = "WGS 84" };
        var model = new SwmmHydraulicModel { Name = "Network", Projection = projection };
        return (TestRuntime.Start(projection, model), model);
    }

    /// <summary>
    /// Applies the result to the runtime so that Entity lookups find the imported entities.
    /// </summary>
    private static async Task<AssetProviderSynchronizationResult> Synchronize(ModuleRuntime runtime, HydraulicModel model, byte[] package)
    {
        var result = await model.SynchronizeAsync(new AssetConnectorContext { AssetConnectorFileContent = package });
        runtime.ApplySynchronizationResult(result);
        return result;
    }

    private static T Entity<T>(ModuleRuntime runtime, string name) where T : EntityBase
    {
        return runtime.EntityStore.GetEntities<T>().Single(e => e.Name == name);
    }

    /// <summary>
    /// Entries are written inside the archive's using block, so the zip is complete before ToArray
    /// reads the stream; ToArray still works after the archive has disposed the MemoryStream.
    /// </summary>
    private static byte[] Package(params (string Name, string Text)[] files)
    {
        using var stream = new MemoryStream();
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            foreach (var (name, text) in files)
            {
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write(text);
            }
        }

        return stream.ToArray();
    }
}
