/*
 * Checks that saving a legacy model creates its result series and that clearing a save flag
 * removes them. For the hydrologic model, each sub-catchment gets wash-off, build-up and
 * snow-depth series, and the extra series follow the model's pollution switch. For the hydraulic
 * model, a junction and a conduit are saved first with some save flags set and then with some
 * cleared. After each save, the simulation series and the pollutant series in the entity store are
 * checked. PollutantSeries finds the pollutant series by their source rather than through the
 * element that owns them.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Configuration.Service;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Swmm.Entities;
using Xunit;
using static FendaVia.Influx.Swmm.Tests.LegacyModels;

namespace FendaVia.Influx.Swmm.Tests;

/// <summary>
/// The configurator saves legacy models and their nodes and links: the result series they need are created, and
/// removed when no longer asked for (J12).
/// </summary>
public class SwmmLegacyOutputSeriesTests
{
    [Fact]
    public async Task SavedHydrologicModelAttachesWashOffBuildUpAndSnowSeriesToEachSubCatchment()
    {
        var (runtime, model) = await ImportHydrologic();
        var tss = Entity<Entities.Pollutant>(runtime, "TSS");
        var catchments = model.Catchment.GetSubCatchments(runtime.EntityStore.Entities);

        // The order matters: both this list and the model outputs below come back as S1 then S2.
        Assert.Equal(new[] { "S1", "S2" }, catchments.Select(c => c.Name));
        foreach (var catchment in catchments)
        {
            // Names are compared in a fixed order: wash-off, then build-up, then snow depth.
            Assert.Equal(
                new[] { "Wash-off TSS", "Build-up TSS", "Snow depth" },
                new[] { model.GetPollutantSerie(catchment, tss), model.GetPollutantBuildUpSerie(catchment, tss), model.GetSnowDepthSerie(catchment) }.Select(s => s.Name));
            // The wash-off series must also be an entity in the store, not only a series the model
            // can return.
            Assert.Contains(model.GetPollutantSerie(catchment, tss), runtime.EntityStore.Entities);
        }

        var outputs = model.GetModelOutputs(runtime.EntityStore.Entities);
        Assert.Equal(new[] { "S1", "S2" }, outputs.Select(o => o.Name));
        Assert.All(outputs, o => Assert.NotNull(o.FlowTimeSeries));
        Assert.NotNull(model.ModelVersion);
        var repository = new ConfigurationRepository(runtime.EntityStore.Entities.OfType<EntityBase>());
        // With pollution enabled, the extra series are exactly the build-up series, one per
        // catchment in catchment order; wash-off and snow depth are not among them.
        Assert.Equal(catchments.Select(c => model.GetPollutantBuildUpSerie(c, tss)), model.GetExtraSeries(repository, null));

        // Switching pollution off empties the extra series at once, with no save in between.
        model.EnablePollution = false;
        Assert.Empty(model.GetExtraSeries(repository, null));
    }

    [Fact]
    public async Task SavedNodesAndLinksGetTheResultSeriesOfTheirFlagsAndLoseThemWhenCleared()
    {
        var (runtime, model) = await ImportHydraulic();
        // The hydraulic model gets its pollutant here, added straight to the store with the model
        // as parent, so the pollutant flags below have something to produce series for.
        var tss = new Entities.Pollutant { Name = "TSS", Parent = model };
        runtime.EntityStore.Entities.Add(tss);
        var j1 = Entity<Junction>(runtime, "J1");
        var c1 = Entity<Conduit>(runtime, "C1");
        j1.SaveDepthResults = j1.SavePollutantResults = true;
        c1.SaveFlowResults = c1.SaveCapacityResults = c1.SavePollutantResults = true;

        // Setting the flags alone creates nothing; the series appear only when the entities are
        // saved.
        runtime.SaveEntities(j1, c1);

        // The series are compared by presence: J1 gets only a depth series, and its inflow and
        // head series stay null.
        Assert.Equal((true, false, false), (j1.SimulationDepthTimeSeries != null, j1.SimulationInflowTimeSeries != null, j1.SimulationHeadTimeSeries != null));
        // C1 gets flow and capacity series but no depth series, since its depth flag was never
        // set.
        Assert.Equal((true, false, true), (c1.SimulationFlowTimeSeries != null, c1.SimulationDepthTimeSeries != null, c1.SimulationCapacityTimeSeries != null));
        Assert.Equal(SwmmResources.SimulationFlowTimeSeriesReference, c1.SimulationFlowTimeSeries.Name);
        // One pollutant series is made per flagged element, and its parent is that element, here
        // J1 then C1.
        Assert.Equal(new EntityBase[] { j1, c1 }, PollutantSeries(runtime, tss).Select(s => s.Parent));

        // C1 keeps its capacity and pollutant flags, so only its flow series should go away on the
        // next save.
        j1.SaveDepthResults = j1.SavePollutantResults = false;
        c1.SaveFlowResults = false;
        runtime.SaveEntities(j1, c1);

        Assert.Null(j1.SimulationDepthTimeSeries);
        Assert.Null(c1.SimulationFlowTimeSeries);
        Assert.NotNull(c1.SimulationCapacityTimeSeries);
        // Only C1's pollutant series is left in the store, so J1's series was removed, not just
        // detached.
        Assert.Equal(new[] { (EntityBase)c1 }, PollutantSeries(runtime, tss).Select(s => s.Parent));
    }

    private static IEnumerable<ScalarTimeSeries> PollutantSeries(FendaVia.Influx.Hosting.ModuleRuntime runtime, Entities.Pollutant pollutant)
    {
        // Finds series through their PollutantSource and compares the pollutant with ==, so a
        // series counts no matter which element it hangs on.
        return runtime.EntityStore.GetEntities<ScalarTimeSeries>().Where(s => s.Source is PollutantSource source && source.Pollutant == pollutant);
    }
}
