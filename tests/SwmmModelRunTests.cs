/*
 * Runs a synchronised SwmmModel through its hourly run configuration and checks both the engine
 * input and the saved results. The Network helper puts a zipped input file and a side file in a
 * started test runtime, and each test tweaks the run configuration before synchronising. A
 * scheduled cycle writes an observation execution that saves a hot start, then a forecast
 * execution that uses it. Each execution's Model.inp is read back from a directory named after its
 * id, and Section cuts out one bracketed section for comparison. Other tests read results straight
 * from the engine output through the run service, including dates outside the run and a damaged
 * file.
 */
using System.Globalization;
using System.IO.Compression;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hosting;
using FendaVia.Influx.Model;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Model.Hydraulic.Execution;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.Scenario.Entities;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Execution;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Hierarchy;
using Xunit;

namespace FendaVia.Influx.Swmm.Tests;

/// <summary>
/// The platform runs a synchronised SwmmModel with its run configuration (J4): boundary conditions (J5) and control
/// rules (J6) go into the run input, the forecast starts from the observation's patched hot start (J7) and the
/// results are read from the engine's output (J8).
/// </summary>
public class SwmmModelRunTests
{
    /// <summary>
    /// The package's input file: one catchment, a junction, an outfall, a storage node, one
    /// conduit, a pump, an orifice and a weir, with a TSS concentration inflow at J1 and a 5-minute
    /// report step. Its own dates and its TS_RAIN series are replaced when a run is written.
    /// </summary>
    private const string Inp = """
        [TITLE]
        Run test network

        [OPTIONS]
        FLOW_UNITS CMS
        FLOW_ROUTING DYNWAVE
        START_DATE 01/01/2024
        START_TIME 00:00:00
        END_DATE 01/01/2024
        END_TIME 06:00:00
        WET_STEP 00:15:00
        REPORT_STEP 00:05:00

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

        [INFLOWS]
        J1 TSS "" CONCEN 1.0 1.0 5

        [TIMESERIES]
        TS_RAIN 01/01/2024 00:00 0
        """;

    /// <summary>
    /// The cycle time for the scheduled tests, in UTC; Series samples are placed relative to it.
    /// </summary>
    private static readonly DateTime Noon = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);

    [Fact]
    public async Task ScheduledTaskRunsObservationThenForecastTwice()
    {
        // A 30-minute history means the second cycle's set-up removes the first cycle's records.
        var network = await new Network("RunCycles", n => n.RunConfiguration.RunHistoryToKeep = TimeSpan.FromMinutes(30)).SynchronizeAsync();

        var task = network.RunConfiguration.CreateAssociatedTask();
        task.Execute(network.Runtime.CreateTaskExecutionContext(Noon));
        task.Execute(network.Runtime.CreateTaskExecutionContext(Noon.AddHours(1)));

        // The second cycle's observation continues from the first one and its set-up deleted the older records.
        var kept = network.Runtime.ModelExecutionRepository.GetModelExecution<SwmmHydraulicModelExecution>(new ModelExecutionCriteria(network.Model, DateTime.MinValue, DateTime.MaxValue, true));
        // Worked ids: the 12:00 cycle writes executions 1 and 2 and the 13:00 cycle writes 3 and
        // 4. Only 3 and 4 are kept, with 3 chained to observation 1 and 4 to observation 3.
        Assert.Equal(new[] { (3, SwmmRunType.Observation, 1), (4, SwmmRunType.Forecast, 3) }, kept.Select(e => (e.Id, e.RunType, e.PreviousRunId ?? 0)));
        var observation = network.InputFile(1);
        // The scheduled observation spans only the one-hour initialization, 11:00 to 12:00, not
        // the six-hour hindcast. REPORT_STEP comes from ResultsTimeStep and THREADS from
        // NumberOfThreads, and the option order is fixed.
        Assert.Equal(new[] { "FLOW_UNITS CMS", "FLOW_ROUTING DYNWAVE", "WET_STEP 00:15:00", "REPORT_STEP 00:15:00", "THREADS 2", "START_DATE 01/01/2024", "START_TIME 11:00:00", "REPORT_START_DATE 01/01/2024", "REPORT_START_TIME 11:00:00", "END_DATE 01/01/2024", "END_TIME 12:00:00", "IGNORE_ROUTING NO" }, Section(observation, "OPTIONS"));
        // The observation only saves a hot start; it does not use one.
        Assert.Equal(new[] { "SAVE HOTSTART \"output_hotstart.hsf\"" }, Section(observation, "FILES"));
        Assert.Equal(new[] { "SUBCATCHMENTS ALL", "NODES ALL", "LINKS ALL" }, Section(observation, "REPORT"));
        // The package's TS_RAIN series is not carried into the run input.
        Assert.Empty(Section(observation, "TIMESERIES"));
        // The side file from the package is copied unchanged into the run directory.
        Assert.Equal("curve data", File.ReadAllText(Path.Combine(network.RunDirectory(1), "curves.txt")));
        // The second observation runs 12:00 to 13:00, starting from the hot start that observation
        // 1 saved.
        Assert.Contains("START_TIME 12:00:00", network.InputFile(3));
        Assert.Contains("USE HOTSTART \"input_hotstart_1.hsf\"", network.InputFile(3));
        // Forecast 4 ends at 15:00: cycle time 13:00 plus the two-hour forecast.
        Assert.Contains("END_TIME 15:00:00", network.InputFile(4));

        // Node levels are depth plus invert: observed up to each time of forecast, then the last forecast.
        var level = network.Model.LevelTimeSeries.GetKeyTimeSeries("J1");
        // J1's invert is 10 and its initial depth 0.5, hence 10.5. The eight samples run 11:15 to
        // 13:00, starting one 15-minute step after the first observation's start.
        Assert.Equal(Enumerable.Range(1, 8).Select(i => (Noon.AddHours(-1).AddMinutes(15 * i), 10.5)), level.GetDataSamples(DateTime.MinValue, DateTime.MaxValue).Select(s => (s.Time, s.Value)));
        // The best samples reach 15:00, the end of the last forecast.
        Assert.Equal(Noon.AddHours(3), level.GetBestDataSamples(DateTime.MinValue, DateTime.MaxValue).Last().Time);
        // 0.2 is C1's initial flow in the package's conduit line.
        Assert.Equal(0.2, network.Model.FlowTimeSeries.GetKeyTimeSeries("C1").GetDataSample(Noon).Value, 6);
    }

    [Fact]
    public async Task ManualAndOfflineRunsTakeTheirOwnTimes()
    {
        var network = await new Network("RunManual").SynchronizeAsync();
        var runService = network.Runtime.RunServiceFactory.GetRunService(typeof(SwmmModel));

        // The default options are taken from the run service, not from the task, and then run as a
        // manual execution.
        var parameters = (SwmmModelRunUserParameters)runService.GetUserRunDefaultOptions(network.RunConfiguration);
        var manual = network.Runtime.CreateTaskExecutionContext(DateTime.UtcNow);
        manual.Parameters = parameters;
        network.RunConfiguration.CreateAssociatedTask().Execute(manual);
        // The offline run from noon to 14:00 writes executions 3 and 4.
        network.RunConfiguration.CreateAssociatedOfflineTask().ExecuteOffline(network.Runtime.CreateOfflineExecutionContext(Noon, Noon.AddHours(2), true));

        // A manual observation covers the whole hindcast; the forecast continues from it.
        Assert.Equal(TimeSpan.FromHours(6), parameters.HindcastPeriod);
        // Execution 1 is the manual observation and spans the full six hours, unlike a scheduled
        // one.
        Assert.Contains($"START_TIME {parameters.TimeOfForecast.AddHours(-6):HH:mm:ss}", network.InputFile(1));
        Assert.Contains($"END_TIME {parameters.TimeOfForecast.AddHours(2):HH:mm:ss}", network.InputFile(2));
        Assert.Contains("USE HOTSTART \"input_hotstart_1.hsf\"", network.InputFile(2));
        // The offline observation starts at 11:00, one hour of initialization before noon.
        Assert.Contains("START_TIME 11:00:00", network.InputFile(3));
        Assert.Contains("USE HOTSTART \"input_hotstart_3.hsf\"", network.InputFile(4));
    }

    [Fact]
    public async Task BoundaryConditionsAreWrittenIntoTheRunInput()
    {
        // The inflow goes to a list of nodes written with a space after the comma; the package already has a TSS
        // inflow at J1. The run takes place under a culture whose date separator is not a slash.
        var network = await new Network("RunBoundaries", n =>
        {
            n.AddBoundaries();
            // A node list written as "J1, ST1" yields one inflow line per node, so the space after
            // the comma is ignored.
            n.RunConfiguration.FlowBoundaryConfigurations[0].FlowBoundaryConditionalTimeSeries.TimeSeriesCollection[0].NodeId = "J1, ST1";
        }).SynchronizeAsync();

        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // As in the legacy test, the culture is restored even if the run throws.
            network.RunConfiguration.CreateAssociatedTask().Execute(network.Runtime.CreateTaskExecutionContext(Noon));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        var input = network.InputFile(1);
        Assert.Contains("START_DATE 01/01/2024", Section(input, "OPTIONS"));
        // The gauge is renamed after the catchment's rain series, with a 15-minute interval, and
        // S1 is pointed at it.
        Assert.Equal(new[] { "Rainfall_TimeSeries_S1_01 INTENSITY 00:15:00 1.0 TIMESERIES ts_Rainfall_TimeSeries_S1_01" }, Section(input, "RAINGAGES"));
        Assert.Equal(new[] { "S1 Rainfall_TimeSeries_S1_01 J1 2 50 100 0.5 0" }, Section(input, "SUBCATCHMENTS"));
        // The package's TSS inflow at J1 is rewritten to use the boundary's series instead of
        // being repeated.
        Assert.Equal(new[] { "J1 FLOW ts_inflow_J1 FLOW 1.0 1.0", "ST1 FLOW ts_inflow_ST1 FLOW 1.0 1.0", "J1 TSS ts_TSS_CONCEN_J1 CONCEN 1 1.0" }, Section(input, "INFLOWS"));
        Assert.Equal(new[] { "OUT1 8 TIMESERIES ts_level_OUT1 NO" }, Section(input, "OUTFALLS"));
        var series = Section(input, "TIMESERIES");
        // The five rain lines cover 11:00 to 12:00, and each written value is four times the
        // sample: i mod 4 gives 0,1,2,3,0 from 11:00, written as 0,4,8,12,0.
        Assert.Equal(new[] { "0", "4", "8", "12", "0" }, series.Where(l => l.StartsWith("ts_Rainfall")).Select(l => l.Split(' ')[3]));
        Assert.Contains("ts_Rainfall_TimeSeries_S1_01 01/01/2024 11:15:00 4", series);
        // Inflow i/4 at 11:30, where i = 6, gives 1.5.
        Assert.Contains("ts_inflow_J1 01/01/2024 11:30:00 1.5", series);
        Assert.Contains("TS_BASE 01/01/2024 11:00:00 1", series);
        // The level series includes the 12:00 sample at the time of forecast.
        Assert.Contains("ts_level_OUT1 01/01/2024 12:00:00 8.5", series);
        Assert.Contains("ts_TSS_CONCEN_J1 01/01/2024 11:45:00 20", series);
    }

    [Fact]
    public async Task BoundarySeriesGoToDataFilesAndUnmetConditionsAreLeftOut()
    {
        var network = await new Network("RunDataFiles", n =>
        {
            n.Model.WriteTimeSeriesInExternalFiles = true;
            n.AddBoundaries();
            // An all-zero Alert series against a threshold of 1 leaves the level condition unmet,
            // so the level boundary is dropped.
            n.RunConfiguration.LevelBoundaryConfigurations[0].LevelBoundaryConditionalTimeSeries.ConditionalTimeSeries = new BoundaryConditionalTimeSeries { TimeSeries = Series("Alert", _ => 0), Threshold = 1 };
        }).SynchronizeAsync();

        network.RunConfiguration.CreateAssociatedTask().Execute(network.Runtime.CreateTaskExecutionContext(Noon));

        var input = network.InputFile(1);
        // With external files, each series line only names its .dat file; the level series is
        // missing.
        Assert.Equal(new[] { "ts_Rainfall_TimeSeries_S1_01 FILE Rainfall_TimeSeries_S1_01.dat", "ts_inflow_J1 FILE inflow_J1.dat", "TS_BASE FILE TS_BASE.dat", "ts_TSS_CONCEN_J1 FILE TSS_CONCEN_J1.dat" }, Section(input, "TIMESERIES"));
        // Without its condition, the outfall keeps the package's FREE definition.
        Assert.Equal(new[] { "OUT1 8 FREE NO" }, Section(input, "OUTFALLS"));
        Assert.Contains("01/01/2024 11:30:00 1.5", File.ReadAllLines(Path.Combine(network.RunDirectory(1), "inflow_J1.dat")));
        // No data file is written for the series that was left out.
        Assert.False(File.Exists(Path.Combine(network.RunDirectory(1), "level_OUT1.dat")));
    }

    [Fact]
    public async Task ControlRulesBecomeRuleBlocksWithTheirSeries()
    {
        var network = await new Network("RunRules", n =>
        {
            n.AddRule(new SwmmWeirControlRule { Name = "W1 gate", LinkToRegulate = "W1", ForcingRule = new AbsolutePositionForcingRule { TimeSeries = Series("W1", i => 11 + (0.5 * (i % 3))) } });
            // The valve's 50 percent is written as a fraction, 0.5.
            n.AddRule(new SwmmValveControlRule { Name = "OR1 valve", LinkToRegulate = "OR1", ForcingRule = new OpeningPercentageForcingRule { TimeSeries = Series("OR1", _ => 50) } });
            // The pump series alternates 0 and 1, giving one rule per 15-minute sample.
            n.AddRule(new SwmmPumpControlRule { Name = "P1 pump", LinkToRegulate = "P1", ForcingRule = new OpeningPercentageForcingRule { TimeSeries = Series("P1", i => i % 2) } });
            // The flow rule carries PID gains 1, 2 and 3, which are written into the rule.
            n.AddRule(new SwmmValveControlRule { Name = "OR1 flow", LinkToRegulate = "OR1", ForcingRule = new FlowRegulationForcingRule { TimeSeries = Series("OR1 flow", _ => 0.3), Pid = new PidParameters { Proportional = 1, Integral = 2, Derivate = 3 } } });
        }).SynchronizeAsync();

        network.RunConfiguration.CreateAssociatedTask().Execute(network.Runtime.CreateTaskExecutionContext(Noon));

        var input = network.InputFile(1);
        var controls = Section(input, "CONTROLS");
        // Each rule is named after the run phase, the rule name with spaces replaced, its forcing
        // kind and a sample index. The first rule applies from simulation time 0 and gets priority
        // 4.
        Assert.Equal(new[] { "RULE Hindcast_W1_gate_POSITION_0", "IF SIMULATION TIME >= 00:00:00", "THEN WEIR W1 SETTING = TIMESERIES TS_Hindcast_W1_gate_POSITION_0", "PRIORITY 4" }, controls.Take(4));
        Assert.Contains("THEN ORIFICE OR1 SETTING = TIMESERIES TS_Hindcast_OR1_valve_OPENING_PERCENTAGE_0", controls);
        Assert.Contains("THEN ORIFICE OR1 SETTING = PID 1 2 3", controls);
        // Rule index 1 covers the sample at 11:15: the observation starts at 11:00, so it applies
        // from 00:15 up to 00:30.
        Assert.Equal(new[] { "RULE Hindcast_P1_pump_PUMPSTATE_1", "IF SIMULATION TIME > 00:15:00", "AND SIMULATION TIME <= 00:30:00", "THEN PUMP P1 SETTING = TIMESERIES TS_Hindcast_P1_pump_PUMPSTATE_1" }, controls.SkipWhile(l => !l.EndsWith("PUMPSTATE_1")).Take(4));
        var series = Section(input, "TIMESERIES");
        Assert.Equal(new[] { "0.5", "0", "1", "0.5" }, series.Where(l => l.StartsWith("TS_Hindcast_W1_gate")).Select(l => l.Split(' ')[3]));
        Assert.Contains("TS_Hindcast_OR1_valve_OPENING_PERCENTAGE_0 01/01/2024 11:45:00 0.5", series);
        Assert.Contains("TS_Hindcast_P1_pump_PUMPSTATE_1 01/01/2024 11:15:00 1", series);
    }

    [Fact]
    public async Task RuleTimesMoreThanADayIntoTheRunAreWrittenInHours()
    {
        var network = await new Network("RunLongRules", n =>
        {
            // With a 26-hour initialization, the observation starts at 10:00 the previous day, so
            // the series' first sample, at 10:00 on the run day, is 24 h in.
            n.RunConfiguration.Hindcast = TimeSpan.FromHours(30);
            n.RunConfiguration.Initialization = TimeSpan.FromHours(26);
            n.AddRule(new SwmmPumpControlRule { Name = "P1 pump", LinkToRegulate = "P1", ForcingRule = new OpeningPercentageForcingRule { TimeSeries = Series("P1", i => i % 2) } });
        }).SynchronizeAsync();

        network.RunConfiguration.CreateAssociatedTask().Execute(network.Runtime.CreateTaskExecutionContext(Noon));

        var controls = Section(network.InputFile(1), "CONTROLS");
        // The 10:15 sample becomes 24:15:00: elapsed hours are not wrapped into days.
        Assert.Equal(new[] { "IF SIMULATION TIME > 24:15:00", "AND SIMULATION TIME <= 24:30:00" }, controls.SkipWhile(l => !l.EndsWith("PUMPSTATE_1")).Skip(1).Take(2));
    }

    [Fact]
    public async Task ForecastStartsFromThePatchedHotStartOfTheObservation()
    {
        var network = await new Network("RunHotStart", n =>
        {
            var levels = new StorageWaterLevelInitialConditions();
            // The initial storage level for ST1 is taken from a series fixed at 2.5.
            levels.Conditions.Add(new StorageWaterLevelInitialCondition { Name = "ST1", StorageWaterLevelInput = Input(new StorageWaterLevelInitialConditionInput(), Series("ST1 level", _ => 2.5)) });
            n.RunConfiguration.StorageWaterLevelInitialConditions.Add(levels);
            var pollutants = new StoragePollutantInitialConditions();
            // The initial TSS for ST1 is taken from a series fixed at 35.
            pollutants.Conditions.Add(new StoragePollutantInitialCondition { Name = "ST1", Pollutant = "TSS", StorageInput = Input(new StorageWaterLevelInitialConditionInput(), Series("ST1 TSS", _ => 35)) });
            n.RunConfiguration.StoragePollutantInitialConditions.Add(pollutants);
        }).SynchronizeAsync();

        network.RunConfiguration.CreateAssociatedTask().Execute(network.Runtime.CreateTaskExecutionContext(Noon));

        // Only the forecast, execution 2, uses the hot start file; the observation starts cold.
        Assert.Contains("USE HOTSTART \"input_hotstart_1.hsf\"", Section(network.InputFile(2), "FILES"));
        Assert.DoesNotContain("USE HOTSTART", network.InputFile(1));
        // The storage node ST1 is the last node: depth (feet), lateral flow, residence time and TSS, before the four
        // links (flow, depth, setting, TSS).
        var hotStart = File.ReadAllBytes(Path.Combine(network.RunDirectory(2), "input_hotstart_1.hsf"));
        // Worked offset: the four link records of 16 bytes take 64 bytes, and ST1's 16-byte record
        // sits just before them.
        var node = hotStart.Length - (4 * 16) - 16;
        // Depth is stored in feet as a single-precision float: 2.5 m / 0.3048 ≈ 8.2021.
        Assert.Equal(2.5 / 0.3048, BitConverter.ToSingle(hotStart, node), 4);
        // Offset 12 is the fourth float of the node record, the TSS value.
        Assert.Equal(35f, BitConverter.ToSingle(hotStart, node + 12));
        // The engine starts the forecast from the patched depth: level 9 + 2.5 instead of the observation's 9 + 1.
        var level = network.Model.LevelTimeSeries.GetKeyTimeSeries("ST1");
        Assert.Equal(10, level.GetDataSample(Noon).Value);
        Assert.Equal(11.5, level.GetDataSample(Noon.AddHours(2)).Value);
    }

    [Fact]
    public async Task ResultsAreReadFromTheEngineOutput()
    {
        // With a zero forecast period, execution 1 is the only run the query needs.
        var network = await new Network("RunResults", n => n.RunConfiguration.Forecast.Period = TimeSpan.Zero).SynchronizeAsync();
        network.RunConfiguration.CreateAssociatedTask().Execute(network.Runtime.CreateTaskExecutionContext(Noon));
        var runService = network.Runtime.RunServiceFactory.GetRunService(typeof(SwmmModel));

        var results = runService.ReadResults(network.RunConfiguration, network.Query(Noon.AddHours(-1), Noon)).ToList();

        // Four times, 11:15 to 12:00; the start instant itself, 11:00, is not returned.
        var times = Enumerable.Range(1, 4).Select(i => Noon.AddHours(-1).AddMinutes(15 * i)).ToArray();
        Assert.All(results, r => Assert.Equal(times, r.Values.Select(v => v.Time)));
        // Results are grouped by type in query order. Within a group, links come first in the
        // order W1, C1, P1, OR1, then nodes, then S1.
        Assert.Equal(
            new[] { "InflowHydrograph W1 C1 P1 OR1 S1", "GroundwaterWaterDepth J1 OUT1 ST1", "GroundwaterVolume W1 C1 P1 OR1 J1 OUT1 ST1", "FlowSpeed W1 C1 P1 OR1", "FlowCapacity W1 C1 P1 OR1", "Rain S1", "PollutantConcentration W1 C1 P1 OR1 J1 OUT1 ST1 S1" },
            results.GroupBy(r => r.Type).Select(g => $"{g.Key} {string.Join(" ", g.Select(r => r.ExternalId))}"));
        // The values match invert plus initial depth from the package: J1 10 + 0.5, OUT1 8, ST1 9
        // + 1.
        Assert.Equal(new[] { 10.5, 8, 10 }, results.Where(r => r.Type == HydraulicModelResultType.GroundwaterWaterDepth).Select(r => r.Values[0].Value));
        // Index 3 is 12:00, where C1 still carries its initial flow of 0.2.
        Assert.Equal(0.2, results.Single(r => r.Type == HydraulicModelResultType.InflowHydrograph && r.ExternalId == "C1").Values[3].Value, 6);
        // Every pollutant result carries the name of the pollutant it was queried for.
        Assert.All(results.Where(r => r.Type == HydraulicModelResultType.PollutantConcentration), r => Assert.Equal("TSS", r.PollutantName));
    }

    [Fact]
    public async Task ResultsWithoutRoutingAreCatchmentsOnlyAndForeignOutputIsRefused()
    {
        var network = await new Network("RunRefused", n => n.RunConfiguration.Forecast.Period = TimeSpan.Zero).SynchronizeAsync();
        network.RunConfiguration.CreateAssociatedTask().Execute(network.Runtime.CreateTaskExecutionContext(Noon));
        var runService = network.Runtime.RunServiceFactory.GetRunService(typeof(SwmmModel));
        var query = network.Query(Noon.AddHours(-1), Noon);

        // Without routing, only catchment results are produced: S1's hydrograph and rain.
        network.RunConfiguration.IgnoreHydraulicRoutage = true;
        var catchments = runService.ReadResults(network.RunConfiguration, query);
        network.RunConfiguration.IgnoreHydraulicRoutage = false;
        // A window three days before the run lies outside the output's dates and is refused with
        // InvalidResultDates.
        var elsewhen = Assert.Throws<NotSupportedException>(() => runService.ReadResults(network.RunConfiguration, network.Query(Noon.AddDays(-3), Noon.AddDays(-3).AddHours(1))));
        var output = Path.Combine(network.RunDirectory(1), "output.out");
        var bytes = File.ReadAllBytes(output);
        // XOR with 0x55 changes the last byte, part of the magic number that closes a SWMM output
        // file, so the reader refuses the file.
        bytes[^1] ^= 0x55;
        File.WriteAllBytes(output, bytes);
        var foreign = Assert.Throws<NotSupportedException>(() => runService.ReadResults(network.RunConfiguration, query));

        Assert.Equal(new[] { "InflowHydrograph S1", "Rain S1" }, catchments.Select(r => $"{r.Type} {r.ExternalId}"));
        Assert.Equal(SwmmResources.InvalidResultDates, elsewhen.Message);
        Assert.Equal(SwmmResources.InvalidMagicNumber, foreign.Message);
    }

    /// <summary>
    /// Lines of a section of an input file, without comments and blank lines.
    /// </summary>
    private static string[] Section(string input, string name)
    {
        // Lines are trimmed, so indented headers still match. Reading starts after the header and
        // stops at the next line that begins with '['.
        return input.Split('\n')
            .Select(l => l.Trim())
            .SkipWhile(l => l != $"[{name}]")
            .Skip(1)
            .TakeWhile(l => !l.StartsWith('['))
            .Where(l => l.Length > 0 && !l.StartsWith(';'))
            .ToArray();
    }

    /// <summary>
    /// A series with a sample every 15 minutes from 10:00 to 16:00.
    /// </summary>
    private static ScalarTimeSeries Series(string name, Func<int, double> value)
    {
        var series = new ScalarTimeSeries { Name = name };
        // 25 samples, 15 minutes apart, from 10:00 to 16:00; value receives the index, so i = 4 is
        // 11:00 and i = 8 is noon.
        var samples = Enumerable.Range(0, 25).Select(i => InfluxDataSampleHelper.CreateRaw(Noon.AddHours(-2).AddMinutes(15 * i), value(i))).ToArray();
        // The save is awaited synchronously, so Series can be called inside a constructor
        // callback.
        series.SaveDataSamplesAsync(samples).GetAwaiter().GetResult();
        return series;
    }

    private static T Input<T>(T input, ScalarTimeSeries series)
        where T : ModelMixedInputDouble
    {
        // The series is added as a simulated input.
        input.Inputs.Add(new ModelMixedInputTimeSeries(ModelInputDataSamplesTypes.Simulated, series));
        return input;
    }

    /// <summary>
    /// A SwmmModel synchronised from a package (the input file and a side file) in a started runtime, with its flow,
    /// depth, volume and speed results enabled and a run configuration scheduled every hour (6 h hindcast, 1 h
    /// initialization, 2 h forecast).
    /// </summary>
    private sealed class Network
    {
        /// <summary>
        /// Holds everything given to the runtime at start; AddRule adds to it, so rules must be
        /// added from the constructor callback.
        /// </summary>
        private readonly List<IEntityBase> entities = new List<IEntityBase>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Network"/> class: builds the entities, lets
        /// <paramref name="configure"/> complete them and starts the runtime over them.
        /// </summary>
        public Network(string name, Action<Network> configure = null)
        {
            // Flow, depth, volume and speed results are enabled, and series are written inline
            // unless a test changes it.
            Model = new SwmmModel
            {
                Name = name,
                ExecutableProfileName = "Swmm5",
                WriteTimeSeriesInExternalFiles = false,
                Projection = new ProjectionSystem { Name = "Local" },
                IsFlowEnabled = true,
                IsWaterDepthEnabled = true,
                IsVolumeEnabled = true,
                IsSpeedEnabled = true,
            };
            // These values set the windows the tests assert: hourly cycles, a 6 h hindcast, a 1 h
            // initialization, a 2 h forecast and 15-minute results.
            RunConfiguration = new SwmmModelRunConfiguration
            {
                Name = "Hourly",
                Model = Model,
                Parent = Model,
                InfluxScheduler = new InfluxSchedulerConfiguration { Period = new PeriodSpan(1, PeriodSpanUnit.Hour) },
                Hindcast = TimeSpan.FromHours(6),
                Initialization = TimeSpan.FromHours(1),
                Forecast = new RunForecastConfiguration { Period = TimeSpan.FromHours(2) },
                RunHistoryToKeep = TimeSpan.FromDays(1),
                Timeout = TimeSpan.FromMinutes(1),
                ResultsTimeStep = TimeSpan.FromMinutes(15),
                NumberOfThreads = 2,
            };
            entities.AddRange(new IEntityBase[] { Model, Model.Projection, RunConfiguration });
            // configure runs before the runtime starts, so the entities it adds are part of it.
            configure?.Invoke(this);
            Runtime = TestRuntime.Start(entities.ToArray());
        }

        public SwmmModel Model { get; }

        public SwmmModelRunConfiguration RunConfiguration { get; }

        public ModuleRuntime Runtime { get; }

        /// <summary>
        /// Synchronises the model from the package, as the asset connector does, then saves it as the configurator does.
        /// </summary>
        public async Task<Network> SynchronizeAsync()
        {
            using var package = new MemoryStream();
            // leaveOpen keeps the stream usable after the archive is disposed, and disposing the
            // archive finishes the zip before ToArray reads it.
            using (var archive = new ZipArchive(package, ZipArchiveMode.Create, true))
            {
                await using (var writer = new StreamWriter(archive.CreateEntry("network.inp").Open()))
                {
                    await writer.WriteAsync(Inp);
                }

                await using (var writer = new StreamWriter(archive.CreateEntry("curves.txt").Open()))
                {
                    await writer.WriteAsync("curve data");
                }
            }

            await Model.SynchronizeAsync(new AssetConnectorContext { AssetConnectorFileContent = package.ToArray() });
            // Saving after synchronising applies what the configurator does on save.
            Runtime.SaveEntities(Model);
            return this;
        }

        /// <summary>
        /// One boundary of each kind, fed by series: rain on S1, inflow and TSS at J1, a named series, a level at OUT1.
        /// </summary>
        public void AddBoundaries()
        {
            var rain = new RainBoundaryConfiguration { Name = "Rain" };
            rain.Timeseries.Add(Input(new RainBoundaryConfigurationTimeSeries { CatchmentId = "S1" }, Series("Rain", i => i % 4)));
            RunConfiguration.RainBoundaryConfigurations.Add(rain);
            var inflow = new FlowBoundaryConfiguration { Name = "Inflow" };
            inflow.FlowBoundaryConditionalTimeSeries.TimeSeriesCollection.Add(Input(new FlowBoundaryConfigurationTimeSeries { NodeId = "J1" }, Series("Inflow", i => i / 4.0)));
            RunConfiguration.FlowBoundaryConfigurations.Add(inflow);
            RunConfiguration.TimeSeriesBoundariesConfiguration.Add(new TimeSeriesBoundariesConfiguration { Name = "TS_BASE", ModelMixedInput = Input(new HydraulicModelMixedInput(), Series("Base", _ => 1)) });
            var level = new LevelBoundaryConfiguration { Name = "Sea" };
            level.LevelBoundaryConditionalTimeSeries.TimeSeriesCollection.Add(Input(new LevelBoundaryConfigurationTimeSeries { NodeId = "OUT1" }, Series("Sea", _ => 8.5)));
            RunConfiguration.LevelBoundaryConfigurations.Add(level);
            RunConfiguration.PollutantsBoundaryConfigurations.Add(new PollutantsBoundaryConfiguration
            {
                PollutantBoundaryConditions = [new PollutantBoundaryCondition { NodeId = "J1", PollutantName = "TSS", Type = PollutantInflowType.Concentration, ModelMixedInput = Input(new HydraulicModelMixedInput(), Series("TSS", _ => 20)) }],
            });
        }

        /// <summary>
        /// Adds a control rule to the rule group of the run configuration.
        /// </summary>
        public void AddRule(ModelControlRuleBase rule)
        {
            // The group is created on the first call and registered once; every later rule goes
            // into that same group.
            if (RunConfiguration.ControlRuleGroups.Count == 0)
            {
                var group = new SwmmModelControlRuleGroup { Name = "Rules", Parent = RunConfiguration };
                RunConfiguration.ControlRuleGroups.Add(group);
                entities.Add(group);
            }

            rule.Parent = RunConfiguration.ControlRuleGroups[0];
            entities.Add(rule);
        }

        /// <summary>
        /// The id is padded to eight digits: execution 1 is in folder 00000001.
        /// </summary>
        public string RunDirectory(int executionId) => Path.Combine(InfluxEnvironment.DataDirectory, "Swmm", Model.Name, executionId.ToString("00000000"));

        public string InputFile(int executionId) => File.ReadAllText(Path.Combine(RunDirectory(executionId), "Model.inp"));

        /// <summary>
        /// A query of every result type for every element of the model.
        /// </summary>
        public HydraulicReadResultQuery Query(DateTime start, DateTime end)
        {
            var structure = Model.ModelStructure;
            var nodes = structure.GetAllNodes().Cast<NetworkElement>().ToList();
            var links = structure.GetAllLinks().Cast<NetworkElement>().ToList();
            var catchments = structure.GetAllCatchments().Cast<NetworkElement>().ToList();
            return new HydraulicReadResultQuery
            {
                Model = Model,
                RunDirectory = RunDirectory(1),
                StartTime = start,
                EndTime = end,
                Elements =
                [
                    new HydraulicReadResultElement { Type = HydraulicModelResultType.InflowHydrograph, Links = links, Catchments = catchments },
                    new HydraulicReadResultElement { Type = HydraulicModelResultType.GroundwaterWaterDepth, Nodes = nodes },
                    new HydraulicReadResultElement { Type = HydraulicModelResultType.GroundwaterVolume, Links = links, Nodes = nodes },
                    new HydraulicReadResultElement { Type = HydraulicModelResultType.FlowSpeed, Links = links },
                    new HydraulicReadResultElement { Type = HydraulicModelResultType.FlowCapacity, Links = links },
                    new HydraulicReadResultElement { Type = HydraulicModelResultType.Rain, Catchments = catchments },
                    new HydraulicReadResultElement { Type = HydraulicModelResultType.PollutantConcentration, PollutantName = "TSS", Links = links, Nodes = nodes, Catchments = catchments },
                ],
            };
        }
    }
}
