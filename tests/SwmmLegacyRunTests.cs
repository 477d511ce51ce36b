using System.IO.Compression;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hosting;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Execution;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Configuration.Services;
using Xunit;
using Xunit.Abstractions;

namespace FendaVia.Influx.Swmm.Tests;

/// <summary>
/// The scheduler runs an imported legacy model: <c>Model.inp</c> written from the model's inputs, the engine at
/// <c>Swmm:Path</c>, the results saved into the result series (J10).
/// </summary>
public class SwmmLegacyRunTests
{
    private const string Network = """
        [TITLE]
        Legacy sewer network

        [OPTIONS]
        FLOW_UNITS CMS
        INFILTRATION HORTON
        FLOW_ROUTING DYNWAVE
        LINK_OFFSETS DEPTH
        START_DATE 01/01/2024
        START_TIME 00:00:00
        END_DATE 01/01/2024
        END_TIME 06:00:00
        REPORT_STEP 00:05:00
        WET_STEP 00:05:00
        DRY_STEP 00:05:00
        ROUTING_STEP 0:00:30

        [JUNCTIONS]
        J1 10 3 0.5 0 0
        J2 9 3 0.4 0 0
        J3 8.5 2.5 0.3 0 0

        [OUTFALLS]
        O1 8 FREE NO

        [STORAGE]
        ST1 9 3 0.2 FUNCTIONAL 10 0.5 100 0 0

        [CONDUITS]
        C1 J1 J2 100 0.013 0 0.1 0.2 0
        C2 J3 O1 80 0.013 0 0 0.1 0

        [ORIFICES]
        OR1 ST1 J1 SIDE 0 0.65 NO 0

        [WEIRS]
        W1 J2 J3 TRANSVERSE 0.5 3.33 NO 0 0 YES

        [XSECTIONS]
        C1 CIRCULAR 1 0 0 0 1
        C2 CIRCULAR 0.8 0 0 0 1
        W1 RECT_OPEN 1.2 2 0 0
        OR1 RECT_CLOSED 0.5 0.5 0 0

        [CONTROLS]
        ;;###RULE_PUMP_GROUP
        ;;###RULE_LOCAL
        RULE R1
        IF NODE ST1 DEPTH > 2
        THEN ORIFICE OR1 SETTING = 0.5
        ;;###RULE_DYNAMIC

        [COORDINATES]
        J1 1000 2000
        J2 1100 2000
        J3 1150 2000
        O1 1230 2000
        ST1 950 2050


        """;

    private static readonly DateTime Time = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);

    private readonly ITestOutputHelper output;

    public SwmmLegacyRunTests(ITestOutputHelper output)
    {
        this.output = output;
    }

    [Fact]
    public async Task HydraulicModelRunsTwoCyclesFromItsInputsAndSavesObservedAndForecastSamples()
    {
        var (runtime, model) = await ImportHydraulic();
        var j1 = Entity<Junction>(runtime, "J1");
        var st1 = Entity<StorageUnit>(runtime, "ST1");
        var c1 = Entity<Conduit>(runtime, "C1");
        j1.SaveDepthResults = st1.SaveDepthResults = c1.SaveFlowResults = true;
        runtime.SaveEntities(j1, st1, c1);
        model.InjectionNodes.Add(new SwmmInjectionNode { Node = j1, TimeSeries = Series(runtime, "Inflow", i => 0.1 * (i % 3)) });
        model.InjectionNodesLevels.Add(new SwmmInjectionNode { Node = Entity<Outfall>(runtime, "O1"), TimeSeries = Series(runtime, "Sea", i => 8.2) });
        model.SwmmDryWeatherFlows.Add(new SwmmDryWeatherFlow { Node = Entity<Junction>(runtime, "J2"), Value = 0.05 });
        st1.HeadForceTimeSeries = new SwmmHotStartForcingInput { TimeSeries = Series(runtime, "ST1 level", i => 2.5) };
        var opening = new DynamicRuleInputTimeSeries();
        opening.Inputs.Add(new SwmmForcingInput { TimeSeries = Series(runtime, "W1 opening", i => 0.5 + 0.25 * (i % 2)) });
        runtime.EntityStore.Entities.Add(new WeirRule { Name = "W1 opening", Parent = model, Link = Entity<SwmmWeir>(runtime, "W1"), HindcastInput = opening, ForecastInput = opening });

        model.Execute(runtime.CreateTaskExecutionContext(Time));
        model.Execute(runtime.CreateTaskExecutionContext(Time.AddMinutes(5)));

        var runs = Runs(runtime, model);
        Assert.Equal(new[] { "Hindcast 11:50 True", "Forecast 12:00 True", "Hindcast 11:55 True", "Forecast 12:05 True" }, runs.Select(r => $"{r.Name} {r.ForecastTime:HH:mm} {r.Success}"));
        var inp = File.ReadAllLines(Path.Combine(runs[2].RunDirectory, "Model.inp"));
        Assert.Contains("START_TIME\t11:50:00", inp);
        Assert.Contains("USE\tHOTSTART\t\"HOTSTART_UP_1.HSF\"", inp);
        Assert.Contains("J1\tFLOW\tTS_J1\tFLOW\t1\t1\t\t", inp);
        Assert.Contains("O1\t8\tTIMESERIES\tTS_LEVEL_O1\tNO", inp);
        Assert.Contains(inp, l => l.StartsWith("J2\tFLOW\t0.05", StringComparison.Ordinal));
        Assert.Contains(inp, l => l.StartsWith("THEN WEIR W1 SETTING = TIMESERIES TS_HINDCAST_W1", StringComparison.Ordinal));
        Assert.Contains("IF NODE ST1 DEPTH > 2", inp);

        var observed = j1.SimulationDepthTimeSeries.GetDataSamples(DateTime.MinValue, DateTime.MaxValue);
        Assert.Equal(Enumerable.Range(-13, 15).Select(i => (Time.AddMinutes(5 * i), 0.5)), observed.Select(s => (s.Time, s.Value)));
        Assert.Equal(new[] { Time, Time.AddMinutes(5) }, c1.SimulationFlowTimeSeries.ForecastTimes);
        Assert.Equal(Enumerable.Range(2, 12).Select(i => Time.AddMinutes(5 * i)), c1.SimulationFlowTimeSeries.GetForecastDataSamples(Time.AddMinutes(5)).Select(s => s.Time));
        Assert.Equal(new[] { 0.2, 2.5 }, new[] { Time.AddMinutes(-15), Time.AddMinutes(-5) }.Select(t => st1.SimulationDepthTimeSeries.GetDataSample(t).Value));
    }

    private static async Task<(ModuleRuntime Runtime, SwmmHydraulicModel Model)> ImportHydraulic()
    {
        var projection = new ProjectionSystem { Name = "WGS 84" };
        var model = new SwmmHydraulicModel { Name = "Network", Projection = projection, Initialization = TimeSpan.FromHours(1), Forecast = TimeSpan.FromHours(1) };
        var runtime = TestRuntime.Start(projection, model);
        runtime.ApplySynchronizationResult(await model.SynchronizeAsync(new AssetConnectorContext { AssetConnectorFileContent = Package(("network.inp", Network)) }));
        return (runtime, model);
    }

    private static SwmmModelExecution<TModel>[] Runs<TModel>(ModuleRuntime runtime, TModel model) where TModel : FendaVia.Influx.Entities.Model, ISwmmModel
    {
        return runtime.ModelExecutionRepository.GetModelExecution<SwmmModelExecution<TModel>>(new ModelExecutionCriteria(model, DateTime.MinValue, DateTime.MaxValue, false)).ToArray();
    }

    private static T Entity<T>(ModuleRuntime runtime, string name) where T : EntityBase
    {
        return runtime.EntityStore.GetEntities<T>().Single(e => e.Name == name);
    }

    /// <summary>
    /// A series in the store with a sample every 5 minutes from 2 hours before to 2 hours after <see cref="Time"/>.
    /// </summary>
    private static ScalarTimeSeries Series(ModuleRuntime runtime, string name, Func<int, double> value)
    {
        var series = new ScalarTimeSeries { Name = name };
        series.SaveDataSamplesAsync(Enumerable.Range(0, 49).Select(i => InfluxDataSampleHelper.CreateRaw(Time.AddMinutes(5 * i - 120), value(i))).ToArray()).GetAwaiter().GetResult();
        runtime.EntityStore.Entities.Add(series);
        return series;
    }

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
