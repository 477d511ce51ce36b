using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Influx.Hosting;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Execution;
using Lordetro.Em2s.Hierarchy;
using Xunit;
using Xunit.Abstractions;

namespace FendaVia.Influx.Swmm.Tests;

public class SwmmModelRunTests
{
    private readonly ITestOutputHelper output;

    public SwmmModelRunTests(ITestOutputHelper output) => this.output = output;

    internal const string Inp = """
[TITLE]
Run test network

[OPTIONS]
FLOW_UNITS CMS
INFILTRATION HORTON
FLOW_ROUTING DYNWAVE
START_DATE 01/01/2024
START_TIME 00:00:00
REPORT_START_DATE 01/01/2024
REPORT_START_TIME 00:00:00
END_DATE 01/01/2024
END_TIME 06:00:00
WET_STEP 00:15:00
DRY_STEP 01:00:00
REPORT_STEP 00:15:00

[RAINGAGES]
RG1 INTENSITY 0:15 1.0 TIMESERIES TS_RAIN

[SUBCATCHMENTS]
S1 RG1 J1 2 50 100 0.5 0

[JUNCTIONS]
J1 10 3 0.5 0 0

[OUTFALLS]
OUT1 8 FREE NO

[STORAGE]
ST1 9 4 1 FUNCTIONAL 1000 0 0 0 0

[CONDUITS]
C1 J1 ST1 100 0.013 0 0 0.2

[PUMPS]
P1 ST1 OUT1 * ON 0 0

[ORIFICES]
OR1 ST1 OUT1 SIDE 0 0.65 NO 0

[WEIRS]
W1 ST1 OUT1 TRANSVERSE 2 3.33 NO 0 0

[XSECTIONS]
C1 CIRCULAR 1 0 0 0 1
OR1 RECT_CLOSED 1 1 0 0
W1 RECT_OPEN 1 2 0 0

[POLLUTANTS]
TSS MG/L 0 0 0 0 NO 0 0 0
""";

    private static ScalarTimeSeries Series(string name, DateTime from, DateTime to, Func<int, double> value)
    {
        var series = new ScalarTimeSeries { Name = name };
        var samples = new List<DataSample<double>>();
        for (var (time, i) = (from, 0); time <= to; time = time.AddMinutes(15), i++)
        {
            samples.Add(InfluxDataSampleHelper.CreateRaw(time, value(i)));
        }

        series.SaveDataSamplesAsync(samples.ToArray()).GetAwaiter().GetResult();
        return series;
    }

    private static T Input<T>(T input, ScalarTimeSeries series) where T : ModelMixedInputDouble
    {
        input.Inputs.Add(new ModelMixedInputTimeSeries(ModelInputDataSamplesTypes.Simulated, series));
        return input;
    }

    [Fact]
    public void Scratch()
    {
        var model = new SwmmModel { Name = "RunScratch", ExecutableProfileName = "Swmm5", InpFileContent = Inp, WriteTimeSeriesInExternalFiles = false, FlowTimeSeries = new KeyValueTableTimeSeries(), LevelTimeSeries = new KeyValueTableTimeSeries() };
        var projection = new ProjectionSystem { Name = "Local" };
        model.Projection = projection;
        using (var zip = new MemoryStream())
        {
            using (var archive = new System.IO.Compression.ZipArchive(zip, System.IO.Compression.ZipArchiveMode.Create, true))
            {
                using (var w = new StreamWriter(archive.CreateEntry("network.inp").Open())) w.Write(Inp + "\n[TIMESERIES]\nTS_RAIN 01/01/2024 00:00 0\n");
                using (var w = new StreamWriter(archive.CreateEntry("curves.txt").Open())) w.Write("side file");
            }
            var syncRuntime = TestRuntime.Start(model, projection);
            var result = model.SynchronizeAsync(new Lordetro.Em2s.Configuration.Services.AssetConnectorContext { AssetConnectorFileContent = zip.ToArray() }).GetAwaiter().GetResult();
            foreach (var l in result.LogEntries) output.WriteLine("log: " + l);
        }
        output.WriteLine("AdditionalModelFiles: " + string.Join(",", model.AdditionalModelFiles.Select(f => f.FileName)));
        output.WriteLine(model.InpFileContent);
        foreach (var l in model.ModelStructure.GetAllLinks()) output.WriteLine($"{l.Id} {l.Type} {l.UpstreamInvert} {l.UpstreamRoof}");
        var from = new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Utc);
        var to = from.AddHours(6);
        var runConfiguration = new SwmmModelRunConfiguration
        {
            Name = "Forecast",
            Model = model,
            Parent = model,
            InfluxScheduler = new InfluxSchedulerConfiguration { Period = new PeriodSpan(1, PeriodSpanUnit.Hour) },
            Hindcast = TimeSpan.FromHours(6),
            Initialization = TimeSpan.FromHours(1),
            Forecast = new RunForecastConfiguration { Period = TimeSpan.FromHours(2) },
            RunHistoryToKeep = TimeSpan.FromDays(1),
            Timeout = TimeSpan.FromMinutes(1),
            ResultsTimeStep = TimeSpan.FromMinutes(15),
        };
        var rain = new RainBoundaryConfiguration { Name = "Rain" };
        rain.Timeseries.Add(Input(new RainBoundaryConfigurationTimeSeries { CatchmentId = "S1" }, Series("Rain", from, to, i => i % 4)));
        runConfiguration.RainBoundaryConfigurations.Add(rain);
        var flow = new FlowBoundaryConfiguration { Name = "Inflow" };
        flow.FlowBoundaryConditionalTimeSeries.TimeSeriesCollection.Add(Input(new FlowBoundaryConfigurationTimeSeries { NodeId = "J1" }, Series("Flow", from, to, i => 0.1 * i)));
        runConfiguration.FlowBoundaryConfigurations.Add(flow);
        runConfiguration.TimeSeriesBoundariesConfiguration.Add(new FendaVia.Influx.Scenario.Entities.TimeSeriesBoundariesConfiguration { Name = "TS_BASE", ModelMixedInput = Input(new HydraulicModelMixedInput(), Series("Base", from, to, i => 1)) });
        var level = new LevelBoundaryConfiguration { Name = "Sea" };
        level.LevelBoundaryConditionalTimeSeries.TimeSeriesCollection.Add(Input(new LevelBoundaryConfigurationTimeSeries { NodeId = "OUT1" }, Series("Sea", from, to, i => 8.5)));
        runConfiguration.LevelBoundaryConfigurations.Add(level);
        runConfiguration.PollutantsBoundaryConfigurations.Add(new PollutantsBoundaryConfiguration { PollutantBoundaryConditions = [new PollutantBoundaryCondition { NodeId = "J1", PollutantName = "TSS", Type = PollutantInflowType.Concentration, ModelMixedInput = Input(new HydraulicModelMixedInput(), Series("Tss", from, to, i => 20)) }] });
        var levels = new StorageWaterLevelInitialConditions();
        levels.Conditions.Add(new StorageWaterLevelInitialCondition { Name = "ST1", StorageWaterLevelInput = Input(new StorageWaterLevelInitialConditionInput(), Series("St1", from, to, i => 2.5)) });
        runConfiguration.StorageWaterLevelInitialConditions.Add(levels);
        var group = new SwmmModelControlRuleGroup { Name = "Rules", Parent = runConfiguration };
        runConfiguration.ControlRuleGroups.Add(group);
        var rule = new SwmmWeirControlRule { Name = "W1 position", Parent = group, LinkToRegulate = "W1", ForcingRule = new AbsolutePositionForcingRule { TimeSeries = Series("W1", from, to, i => 11 + 0.25 * (i % 3)) } };
        var pump = new SwmmPumpControlRule { Name = "P1 state", Parent = group, LinkToRegulate = "P1", ForcingRule = new OpeningPercentageForcingRule { TimeSeries = Series("P1", from, to, i => i % 2) } };
        var runtime = TestRuntime.Start(model, runConfiguration, group, rule, pump);
        FendaVia.Influx.Core.HydraulicExecution.RemoteExecutionBehavior.Configuration = TestRuntime.Configuration(("ComputeNode:Profiles:Swmm5", "/tmp/art_j7/bin/Swmm5/debug/Swmm5.dll"));
        var time = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        var task = runConfiguration.CreateAssociatedTask();
        try
        {
            task.Execute(runtime.CreateTaskExecutionContext(time));
            task.Execute(runtime.CreateTaskExecutionContext(time.AddHours(1)));
        }
        finally
        {
            foreach (var e in runtime.ModelExecutionRepository.GetModelExecution<ModelExecution>(new ModelExecutionCriteria(model, DateTime.MinValue, DateTime.MaxValue, false)))
            {
                output.WriteLine($"{e.Id} {e.Name} {e.RunDirectory} {e.Success} {e.Errors}");
                foreach (var f in Directory.GetFiles(e.RunDirectory)) output.WriteLine("  " + f);
                var inpPath = Path.Combine(e.RunDirectory, "Model.inp");
                if (File.Exists(inpPath)) output.WriteLine(File.ReadAllText(inpPath));
            }
            foreach (var k in model.LevelTimeSeries.Keys) output.WriteLine(k + ": " + string.Join(" ", model.LevelTimeSeries.GetKeyTimeSeries(k).GetBestDataSamples(DateTime.MinValue, DateTime.MaxValue).Select(x => $"{x.Time:HH:mm}={x.Value}")));
            foreach (var k in model.FlowTimeSeries.Keys) output.WriteLine(k + ": " + string.Join(" ", model.FlowTimeSeries.GetKeyTimeSeries(k).GetBestDataSamples(DateTime.MinValue, DateTime.MaxValue).Select(x => $"{x.Time:HH:mm}={x.Value}")));
        }
    }
}
