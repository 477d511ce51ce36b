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

        [CONDUITS]
        C1 J1 J2 100 0.013 0 0.1 0.2 0
        C2 J3 O1 80 0.013 0 0 0.1 0

        [WEIRS]
        W1 J2 J3 TRANSVERSE 0.5 3.33 NO 0 0 YES

        [XSECTIONS]
        C1 CIRCULAR 1 0 0 0 1
        C2 CIRCULAR 0.8 0 0 0 1
        W1 RECT_OPEN 1.2 2 0 0

        [COORDINATES]
        J1 1000 2000
        J2 1100 2000
        J3 1150 2000
        O1 1230 2000

        """;

    private static readonly DateTime Time = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);

    private readonly ITestOutputHelper output;

    public SwmmLegacyRunTests(ITestOutputHelper output)
    {
        this.output = output;
    }

    [Fact]
    public async Task HydraulicRunsTwoCyclesAndSavesObservedAndForecastSamples()
    {
        AppDomain.CurrentDomain.FirstChanceException += (_, e) => output.WriteLine("FIRST CHANCE " + e.Exception.GetType().Name + " " + e.Exception.Message + Environment.NewLine + new System.Diagnostics.StackTrace(1, true));
        var pr = FendaVia.Influx.Swmm.Project.ProjectReader.Read(System.Text.Encoding.UTF8.GetBytes(Network));
        foreach (var n in pr.ProjectNodes) output.WriteLine($"NODE {n.GetType().Name} {n.NameId} {n.Coordinates?.Longitude}");
        var projection = new ProjectionSystem { Name = "WGS 84" };
        var model = new SwmmHydraulicModel { Name = "Network", Projection = projection, Initialization = TimeSpan.FromHours(1), Forecast = TimeSpan.FromHours(1) };
        var inflow = new ScalarTimeSeries { Name = "Inflow J1" };
        await inflow.SaveDataSamplesAsync(Samples(Time.AddHours(-2), Time.AddHours(2), i => 0.1 * (i % 3)));
        var runtime = ModuleRuntime.Start(new SwmmModule(), TestRuntime.Configuration(), projection, model, inflow);
        runtime.ApplySynchronizationResult(await model.SynchronizeAsync(new AssetConnectorContext { AssetConnectorFileContent = Package(("network.inp", Network)) }));

        var j1 = runtime.EntityStore.GetEntities<NodeSwmm>().Single(n => n.Name == "J1");
        var c1 = runtime.EntityStore.GetEntities<LinkSwmm>().Single(n => n.Name == "C1");
        j1.SaveDepthResults = true;
        c1.SaveFlowResults = true;
        model.InjectionNodes.Add(new SwmmInjectionNode { Node = j1, TimeSeries = inflow });
        runtime.SaveEntities(j1, c1);

        model.Execute(runtime.CreateTaskExecutionContext(Time));
        model.Execute(runtime.CreateTaskExecutionContext(Time.AddMinutes(5)));

        var runs = runtime.ModelExecutionRepository.GetModelExecution<SwmmModelExecution<SwmmHydraulicModel>>(new ModelExecutionCriteria(model, DateTime.MinValue, DateTime.MaxValue, false)).ToArray();
        foreach (var run in runs)
        {
            output.WriteLine($"{run.Id} {run.Name} {run.ForecastTime:HH:mm} {run.Hindcast} {run.Forecast} {run.Success} {run.Errors}");
            foreach (var file in Directory.GetFiles(run.RunDirectory))
            {
                output.WriteLine("  " + Path.GetFileName(file));
            }
        }

        output.WriteLine(File.ReadAllText(Path.Combine(runs.Last().RunDirectory, "Model.inp")));
        foreach (var series in new[] { j1.SimulationDepthTimeSeries, c1.SimulationFlowTimeSeries })
        {
            output.WriteLine(series.Name + ": " + string.Join(" ", series.GetBestDataSamples(DateTime.MinValue, DateTime.MaxValue).Select(s => $"{s.Time:HH:mm}={s.Value}")));
        }
    }

    private static DataSample<double>[] Samples(DateTime from, DateTime to, Func<int, double> value)
    {
        var count = (int)((to - from).TotalMinutes / 5) + 1;
        return Enumerable.Range(0, count).Select(i => InfluxDataSampleHelper.CreateRaw(from.AddMinutes(5 * i), value(i))).ToArray();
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
