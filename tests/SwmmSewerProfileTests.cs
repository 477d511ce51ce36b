/*
 * Checks the long profile that an imported legacy hydraulic model builds from a chain of links at
 * one time, and the model's sewer configuration check. A shared setup imports the model, turns on
 * depth results for four nodes and capacity results for the weir W1, and saves one sample for each
 * at the fixed test time. A second helper looks links up by name in the runtime's entity store.
 * The first test reads back conduit and gate sections. The second covers a broken chain, a time
 * without samples, the elevation offset setting and a node whose depth results are off.
 */
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Client;
using FendaVia.Influx.Hosting;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.TimeSeries;
using Xunit;
using static FendaVia.Influx.Swmm.Tests.LegacyModels;

namespace FendaVia.Influx.Swmm.Tests;

/// <summary>
/// The client asks an imported legacy model for the long profile of a chain of links at a time (J11).
/// </summary>
public class SwmmSewerProfileTests
{
    [Fact]
    public async Task ProfileGivesConduitsWithTheirNodeLevelsAndGatesAtTheirPlace()
    {
        var (runtime, model) = await ProfileModel();

        // Links go in chain order, and the sections come back in that same order, one per link.
        var sections = model.ConvertToSewerItems(Links(runtime, "C1", "W1", "C2"), Time, new FormattedDataSampleConverter());

        Assert.Equal(new[] { "C1", "W1", "C2" }, sections.Select(s => s.Name));
        var c1 = Assert.IsType<SewerConduit>(sections[0]);
        Assert.Equal((100, 13, 10, 11, 12, 9.1, 10), (c1.Length, c1.UpstreamGround, c1.UpstreamInvert, c1.UpstreamRoof, c1.DownstreamGround, c1.DownstreamInvert, c1.DownstreamRoof));
        // These levels equal the depths saved for J1 and J2 in ProfileModel, not elevations.
        Assert.Equal((0.6, 0.4), (c1.UpstreamLevel.Value, c1.DownstreamLevel.Value));
        var w1 = Assert.IsType<SewerGate>(sections[1]);
        Assert.Equal((100, 1.2, 9.5, true), (w1.Length, w1.Height, w1.Invert, w1.InvertedInvert));
        // The position is a computed double, so it is compared to nine decimal places.
        Assert.Equal(10.1, w1.Position.Value, 9);
        var c2 = Assert.IsType<SewerConduit>(sections[2]);
        Assert.Equal((80, 8.5, 8, 0.3, 0.1), (c2.Length, c2.UpstreamInvert, c2.DownstreamInvert, c2.UpstreamLevel.Value, c2.DownstreamLevel.Value));

        var errors = new List<ObjectValidationError>();
        // Only ST1 had no depth results turned on, so it gives the single warning.
        model.ValidateSewerConfiguration(runtime.EntityStore.Entities.ToArray(), errors);
        var warning = Assert.Single(errors);
        Assert.Equal((ObjectValidationErrorType.Warning, string.Format(SwmmResources.DepthResultsNotSaved, "ST1")), (warning.Type, warning.Message));
    }

    [Fact]
    public async Task ProfileIsRefusedForABrokenChainOrANodeWithoutDepthResultsAndLevelsStayEmptyWithoutSamples()
    {
        var (runtime, model) = await ProfileModel();
        var converter = new FormattedDataSampleConverter();

        // Without W1 between them, C1 and C2 do not join, and the refusal names C2.
        var broken = Assert.Throws<NotSupportedException>(() => model.ConvertToSewerItems(Links(runtime, "C1", "C2"), Time, converter));
        Assert.Contains("C2", broken.Message, StringComparison.Ordinal);

        // Three hours before the only samples, the section still comes back, with empty levels
        // stamped at the requested time.
        var before = model.ConvertToSewerItems(Links(runtime, "C1"), Time.AddHours(-3), converter);
        var empty = Assert.IsType<SewerConduit>(Assert.Single(before));
        Assert.True(empty.UpstreamLevel.IsEmpty && empty.DownstreamLevel.IsEmpty);
        Assert.Equal(Time.AddHours(-3), empty.UpstreamLevel.Time);

        // Even with head results saved for J2, the elevation offset mode yields empty levels here.
        // The setting is switched back before the next step.
        model.UseElevationOffset = true;
        var j2 = Entity<Junction>(runtime, "J2");
        j2.SaveHeadResults = true;
        runtime.SaveEntities(j2);
        await j2.SimulationHeadTimeSeries.SaveDataSamplesAsync([InfluxDataSampleHelper.CreateRaw(Time, 9.4)]);
        var headless = Assert.IsType<SewerConduit>(Assert.Single(model.ConvertToSewerItems(Links(runtime, "C1"), Time, converter)));
        Assert.True(headless.UpstreamLevel.IsEmpty && headless.DownstreamLevel.IsEmpty);
        model.UseElevationOffset = false;

        var j3 = Entity<Junction>(runtime, "J3");
        j3.SaveDepthResults = false;
        runtime.SaveEntities(j3);
        // Once J3 no longer saves depth results, C2 cannot be profiled, and the message names J3.
        var noDepth = Assert.Throws<NotSupportedException>(() => model.ConvertToSewerItems(Links(runtime, "C2"), Time, converter));
        Assert.Contains("J3", noDepth.Message, StringComparison.Ordinal);
    }

    /// <summary>
    /// The imported network with depth results on every node of the chain, the weir's capacity saved, and the samples
    /// a run saved at <see cref="LegacyModels.Time"/>.
    /// </summary>
    private static async Task<(ModuleRuntime Runtime, SwmmHydraulicModel Model)> ProfileModel()
    {
        var (runtime, model) = await ImportHydraulic();
        // Pairs each node with the depth it gets at Time. Single throws if a name is missing or
        // repeated.
        var depths = new[] { ("J1", 0.6), ("J2", 0.4), ("J3", 0.3), ("O1", 0.1) }.Select(d => (Node: runtime.EntityStore.GetEntities<NodeSwmm>().Single(n => n.Name == d.Item1), Depth: d.Item2)).ToArray();
        var w1 = Entity<SwmmWeir>(runtime, "W1");
        foreach (var (node, _) in depths)
        {
            node.SaveDepthResults = true;
        }

        w1.SaveCapacityResults = true;
        // Saves the changed result settings for the four nodes and the weir in one call.
        runtime.SaveEntities([.. depths.Select(d => d.Node), w1]);
        foreach (var (node, depth) in depths)
        {
            await node.SimulationDepthTimeSeries.SaveDataSamplesAsync([InfluxDataSampleHelper.CreateRaw(Time, depth)]);
        }

        await w1.SimulationCapacityTimeSeries.SaveDataSamplesAsync([InfluxDataSampleHelper.CreateRaw(Time, 0.5)]);
        return (runtime, model);
    }

    private static NetworkLink[] Links(ModuleRuntime runtime, params string[] names)
    {
        // Single throws when a name matches no link or more than one.
        return names.Select(name => (NetworkLink)runtime.EntityStore.GetEntities<LinkSwmm>().Single(l => l.Name == name)).ToArray();
    }
}
