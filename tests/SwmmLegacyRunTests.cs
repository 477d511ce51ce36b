/*
 * Runs imported legacy SWMM models through the scheduler and the offline executor, then checks
 * what each run leaves behind. Every cycle records two runs, a hindcast and a forecast, each with
 * its own directory holding the Model.inp built from the model's inputs. Results are saved into
 * the observed part of a series up to the run's forecast time and into that forecast's samples
 * after it. The later cycle's input switches to a hot start file. The tests also cover the
 * validation warning for a pollutant injected at a node with no inflow, manual and offline
 * windows, and the run record and fault sample left by an engine failure.
 */
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Execution;
using FendaVia.Influx.TimeSeries;
using Xunit;
using static FendaVia.Influx.Swmm.Tests.LegacyModels;

namespace FendaVia.Influx.Swmm.Tests;

/// <summary>
/// The scheduler runs an imported legacy model: <c>Model.inp</c> written from the model's inputs, the engine at
/// <c>Swmm:Path</c>, the results saved into the result series (J10).
/// </summary>
public class SwmmLegacyRunTests
{
    [Fact]
    public async Task HydraulicModelRunsTwoCyclesFromItsInputsAndSavesObservedAndForecastSamples()
    {
        var (runtime, model) = await ImportHydraulic();
        // The package content is replaced to add a rain gauge with a 1.5 interval; the written
        // input shows it as 1:30, so decimal hours become hours and minutes (1.5 h = 1 h 30 min).
        model.FileContent = System.Text.Encoding.UTF8.GetBytes(Network + "[RAINGAGES]\nG1 INTENSITY 1.5 1.0 FILE rain.dat G1 MM\n\n");
        var j1 = Entity<Junction>(runtime, "J1");
        var st1 = Entity<StorageUnit>(runtime, "ST1");
        var c1 = Entity<Conduit>(runtime, "C1");
        // The save flags are set and saved before running, so the depth and flow result series
        // exist to receive samples.
        j1.SaveDepthResults = st1.SaveDepthResults = c1.SaveFlowResults = true;
        runtime.SaveEntities(j1, st1, c1);
        // The inflow cycles through 0, 0.1 and 0.2 (0.1 × i mod 3) and is written as the TS_J1
        // series.
        model.InjectionNodes.Add(new SwmmInjectionNode { Node = j1, TimeSeries = Series(runtime, "Inflow", i => 0.1 * (i % 3)) });
        model.InjectionNodesLevels.Add(new SwmmInjectionNode { Node = Entity<Outfall>(runtime, "O1"), TimeSeries = Series(runtime, "Sea", i => 8.2) });
        model.SwmmDryWeatherFlows.Add(new SwmmDryWeatherFlow { Node = Entity<Junction>(runtime, "J2"), Value = 0.05 });
        st1.HeadForceTimeSeries = new SwmmHotStartForcingInput { TimeSeries = Series(runtime, "ST1 level", i => 2.5) };
        var opening = new DynamicRuleInputTimeSeries();
        // The weir opening alternates between 0.5 and 0.75.
        opening.Inputs.Add(new SwmmForcingInput { TimeSeries = Series(runtime, "W1 opening", i => 0.5 + 0.25 * (i % 2)) });
        var grid = new SpatialTimeSeries { Name = "Flooding depth", SpatialGrid = new SpatialGridInflux { Columns = 2, Rows = 1, Cells = [Cell(0, 900, 1050), Cell(1, 1050, 1120)] } };
        model.SpatialOutputs = [new SwmmSpatialHydraulicOuput { SpatialTimeSeries = grid }];
        // The same input object serves as both the hindcast and the forecast input of the weir
        // rule.
        runtime.EntityStore.Entities.Add(new WeirRule { Name = "W1 opening", Parent = model, Link = Entity<SwmmWeir>(runtime, "W1"), HindcastInput = opening, ForecastInput = opening });

        // The input file keeps its month/day/year dates under a culture with other separators.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            // Two cycles five minutes apart; each one produces a hindcast run and a forecast run.
            model.Execute(runtime.CreateTaskExecutionContext(Time));
            model.Execute(runtime.CreateTaskExecutionContext(Time.AddMinutes(5)));
        }
        finally
        {
            // The culture is restored in finally so that a failing run does not leave de-DE in
            // place for later code on the thread.
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }

        var runs = Runs(runtime, model);
        // Worked names: the cycle at 12:00 records a hindcast with forecast time 11:50 and a
        // forecast at 12:00; the cycle at 12:05 records 11:55 and 12:05. Every run succeeds.
        Assert.Equal(new[] { "Hindcast 11:50 True", "Forecast 12:00 True", "Hindcast 11:55 True", "Forecast 12:05 True" }, runs.Select(r => $"{r.Name} {r.ForecastTime:HH:mm} {r.Success}"));
        // runs[2] is the second cycle's hindcast, the first run that can start from an earlier hot
        // start file.
        var inp = File.ReadAllLines(Path.Combine(runs[2].RunDirectory, "Model.inp"));
        Assert.Contains("START_DATE\t01/01/2024", inp);
        Assert.Contains("START_TIME\t11:50:00", inp);
        // The inflow series starts at the hindcast start, 11:50, with the date still written with
        // slashes.
        Assert.Contains(inp, l => l.StartsWith("TS_J1\t01/01/2024 11:50:00\t", StringComparison.Ordinal));
        Assert.Contains("USE\tHOTSTART\t\"HOTSTART_UP_1.HSF\"", inp);
        // The inflow line is written with tabs and ends in two empty fields.
        Assert.Contains("J1\tFLOW\tTS_J1\tFLOW\t1\t1\t\t", inp);
        Assert.Contains("O1\t8\tTIMESERIES\tTS_LEVEL_O1\tNO", inp);
        Assert.Contains(inp, l => l.StartsWith("J2\tFLOW\t0.05", StringComparison.Ordinal));
        Assert.Contains(inp, l => l.StartsWith("THEN WEIR W1 SETTING = TIMESERIES TS_HINDCAST_W1", StringComparison.Ordinal));
        Assert.Contains("IF NODE ST1 DEPTH > 2", inp);
        Assert.Contains("G1\tINTENSITY\t1:30\t1\tFILE\train.dat\tG1\tMM", inp);

        // Samples up to each run's forecast time are observed, later ones belong to the run's forecast.
        var observed = j1.SimulationDepthTimeSeries.GetDataSamples(DateTime.MinValue, DateTime.MaxValue);
        // Range(-13, 15) yields 15 times, 10:55 to 12:05 in 5-minute steps, all with depth 0.5;
        // the observed part reaches the latest forecast time, 12:05.
        Assert.Equal(Enumerable.Range(-13, 15).Select(i => (Time.AddMinutes(5 * i), 0.5)), observed.Select(s => (s.Time, s.Value)));
        // Only forecast runs add forecast times, so the hindcast times 11:50 and 11:55 do not
        // appear.
        Assert.Equal(new[] { Time, Time.AddMinutes(5) }, c1.SimulationFlowTimeSeries.ForecastTimes);
        // The 12:05 forecast starts one step after its forecast time: 12 samples, 12:10 to 13:05.
        Assert.Equal(Enumerable.Range(2, 12).Select(i => Time.AddMinutes(5 * i)), c1.SimulationFlowTimeSeries.GetForecastDataSamples(Time.AddMinutes(5)).Select(s => s.Time));
        // The second cycle's hot start file carries the storage head forced from its series.
        Assert.Equal(new[] { 0.2, 2.5 }, new[] { Time.AddMinutes(-15), Time.AddMinutes(-5) }.Select(t => st1.SimulationDepthTimeSeries.GetDataSample(t).Value));
        // Takes the last field of the 12:05 forecast; the field is indexed [column, row], so the
        // two cells of the one-row grid are [0,0] and [1,0].
        var field = grid.GetForecastDataSamples(Time.AddMinutes(5)).Last().Value;
        Assert.Equal((0.5, 0.4), (field[0, 0], field[1, 0]));
        // Saving the spatial output also queues a compute for the grid at the second forecast
        // time.
        Assert.Contains(runtime.ComputeDispatcherFactory.Dispatchers.SelectMany(d => d.Computes), c => c.TimeSeries == grid && c.ForecastTime == Time.AddMinutes(5));
    }

    [Fact]
    public async Task HydraulicModelValidationWarnsOfAPollutantInjectedOnlyAtANodeWithoutInflow()
    {
        var (runtime, model) = await ImportHydraulic();
        var j2 = Entity<Junction>(runtime, "J2");
        var tss = new Entities.Pollutant { Name = "TSS", Parent = model };
        // J2 gets a flow injection and a pollutant dry-weather flow, so it has the inflow its
        // pollutant needs.
        model.InjectionNodes.Add(new SwmmInjectionNode { Node = j2, TimeSeries = Series(runtime, "Inflow", i => 0.1) });
        model.SwmmDryWeatherFlows.Add(new SwmmPollutantDryWeatherFlow { Node = j2, Pollutant = tss, Value = 5 });
        // J1 gets only a pollutant inflow, with no flow defined, which triggers the warning.
        model.InjectionNodes.Add(new SwmmPollutantInjectionNodeInflow { Node = Entity<Junction>(runtime, "J1"), Pollutant = tss, TimeSeries = Series(runtime, "TSS", i => 5) });

        // Exactly one issue is expected, and it is a warning rather than an error; the message is
        // the resource with {0} replaced by the pollutant and {1} by the node.
        var warning = Assert.Single(runtime.Validate(model).Errors);
        Assert.Equal((ObjectValidationErrorType.Warning, SwmmResources.FlowMustBeDefinedWithPollutant.Replace("{0}", "TSS").Replace("{1}", "J1")), (warning.Type, warning.Message));
    }

    [Fact]
    public async Task HydrologicModelRunsTwoCyclesFromRainTemperatureAndPollutionAndSavesTheCatchmentSeries()
    {
        var (runtime, model) = await ImportHydrologic();
        var s1 = Entity<FendaVia.Influx.Entities.Catchment>(runtime, "S1");
        var tss = Entity<Entities.Pollutant>(runtime, "TSS");
        // The 12:10 rain sample of S1 is invalid: the 12:05 value (1) lasts two steps, at half the intensity.
        await Entity<HydrologyModelOutput>(runtime, "Rain S1").FlowTimeSeries.SaveDataSamplesAsync([InfluxDataSampleHelper.CreateRaw(Time.AddMinutes(10), 2, false)]);

        model.Execute(runtime.CreateTaskExecutionContext(Time));
        model.Execute(runtime.CreateTaskExecutionContext(Time.AddMinutes(5)));

        var runs = Runs(runtime, model);
        Assert.Equal(new[] { "Hindcast 11:50 True", "Forecast 12:00 True", "Hindcast 11:55 True", "Forecast 12:05 True" }, runs.Select(r => $"{r.Name} {r.ForecastTime:HH:mm} {r.Success}"));
        // The engine's binary output is kept in the run directory next to the input.
        Assert.True(File.Exists(Path.Combine(runs[2].RunDirectory, "output.out")));
        var inp = File.ReadAllLines(Path.Combine(runs[2].RunDirectory, "Model.inp"));
        // Hydrologic runs are written with routing switched off.
        Assert.Contains("IGNORE_ROUTING\tYES", inp);
        Assert.Contains("USE\tHOTSTART\t\"HOTSTART_UP_1.HSF\"", inp);
        Assert.Contains(inp, l => l.StartsWith("R_S1\tINTENSITY\t", StringComparison.Ordinal) && l.EndsWith("TIMESERIES\tTS_S1", StringComparison.Ordinal));
        // This line is matched exactly, with spaces and not tabs.
        Assert.Contains("TIMESERIES    TEMPERATURE", inp);
        Assert.Contains(inp, l => l.StartsWith("LANDUSE_S1\tTSS\tEXT\t", StringComparison.Ordinal) && l.Contains("TS_S1_TSS", StringComparison.Ordinal));
        Assert.Contains(inp, l => l.StartsWith("TS_S1\t", StringComparison.Ordinal));
        // The rain values are read from runs[1], the first forecast, and compared by their last
        // tab-separated field.
        var rain = File.ReadAllLines(Path.Combine(runs[1].RunDirectory, "Model.inp")).Where(l => l.StartsWith("TS_S1\t", StringComparison.Ordinal));
        Assert.Equal(new[] { "24", "36", "0", "6", "6", "36" }, rain.Take(6).Select(l => l.Split('\t')[^1]));

        // Every catchment series, whether flow, wash-off or snow depth, gets the same 15 observed
        // times and both forecast times.
        foreach (var series in new[] { Entity<HydrologyModelOutput>(runtime, "S1").FlowTimeSeries, model.GetPollutantSerie(s1, tss), model.GetSnowDepthSerie(s1) })
        {
            Assert.Equal(Enumerable.Range(-13, 15).Select(i => Time.AddMinutes(5 * i)), series.GetDataSamples(DateTime.MinValue, DateTime.MaxValue).Select(s => s.Time));
            Assert.Equal(new[] { Time, Time.AddMinutes(5) }, series.ForecastTimes);
        }
    }

    [Fact]
    public async Task ManualAndOfflineRunsTakeTheirWindowsAndAFailedEngineRunIsRecordedAsFaulty()
    {
        var (runtime, model) = await ImportHydraulic();
        var j1 = Entity<Junction>(runtime, "J1");
        j1.SaveDepthResults = true;
        runtime.SaveEntities(j1);
        model.FaultTimeSeries = new ScalarTimeSeries { Name = "Fault" };

        // Manual run: the user's window, cold; the next defaults start where its forecast time is.
        var options = Assert.IsType<SwmmRunUserParameters>(model.GetUserRunDefaultOptions());
        Assert.True(options.ColdStart);
        // The manual window is moved one hour back, with a 30-minute hindcast and a 20-minute
        // forecast.
        options.TimeOfForecast = options.TimeOfForecast.AddHours(-1);
        options.HindcastMinutes = 30;
        options.ForecastMinutes = 20;
        var manual = runtime.CreateTaskExecutionContext(options.TimeOfForecast);
        manual.Parameters = options;
        model.Execute(manual);
        var runs = Runs(runtime, model);
        // The manual run is split in two: a 30-minute hindcast without forecast, then a 10-minute
        // hindcast followed by the 20-minute forecast.
        Assert.Equal(new[] { (TimeSpan.FromMinutes(30), TimeSpan.Zero), (TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(20)) }, runs.Select(r => (r.Hindcast, r.Forecast)));
        // A cold start writes no USE hot start line.
        Assert.DoesNotContain(File.ReadAllLines(Path.Combine(runs[0].RunDirectory, "Model.inp")), l => l.StartsWith("USE", StringComparison.Ordinal));
        var next = Assert.IsType<SwmmRunUserParameters>(model.GetUserRunDefaultOptions());
        Assert.False(next.ColdStart);
        // The next defaults switch to a hot start, and their hindcast spans exactly the gap back
        // to the last run's forecast time.
        Assert.Equal((next.TimeOfForecast - runs[1].ForecastTime).TotalMinutes, next.HindcastMinutes);

        // Offline simulation, one step: a cold hindcast over the initialization, then the forecast to the end; in a
        // simulation the run's window is cleared from the result series before the samples are saved.
        await j1.SimulationDepthTimeSeries.SaveDataSamplesAsync([InfluxDataSampleHelper.CreateRaw(Time.AddMinutes(-58), 9)]);
        // SimulationId marks the saves as belonging to a simulation, and it is reset afterwards so
        // later saves are not treated as one.
        InfluxAsyncQueryOptions.SimulationId = 1;
        model.ExecuteOffline(runtime.CreateOfflineExecutionContext(Time, Time.AddMinutes(30), true));
        InfluxAsyncQueryOptions.SimulationId = null;
        runs = Runs(runtime, model);
        // Skip(2) drops the two manual runs. The offline step records a one-hour cold hindcast
        // ending at 12:00 and a 30-minute forecast from 12:00.
        Assert.Equal(new[] { (Time, TimeSpan.FromHours(1), TimeSpan.Zero), (Time, TimeSpan.Zero, TimeSpan.FromMinutes(30)) }, runs.Skip(2).Select(r => (r.ForecastTime, r.Hindcast, r.Forecast)));
        // The 11:02 sample is cleared by the hindcast; the forecast's window (12:00 to 12:30) also clears the hindcast's
        // last sample, at 12:00, and the engine reports from one step after the start, as the forecast of 12:00.
        Assert.Equal(Enumerable.Range(-11, 11).Select(i => (Time.AddMinutes(5 * i), 0.5)), j1.SimulationDepthTimeSeries.GetDataSamples(Time.AddHours(-1), Time.AddHours(1)).Select(s => (s.Time, s.Value)));
        // Six forecast samples, 12:05 to 12:30, one step apart up to the end of the window.
        Assert.Equal(Enumerable.Range(1, 6).Select(i => Time.AddMinutes(5 * i)), j1.SimulationDepthTimeSeries.GetForecastDataSamples(Time).Select(s => s.Time));

        // The engine refuses the input file: the run is saved as failed, the model's fault series flags it.
        model.FileContent = System.Text.Encoding.UTF8.GetBytes(Network.Replace("C2 J3 O1", "C2 J3 O9", StringComparison.Ordinal));
        // Execute throws, but only after the failed run has been saved, so it can still be read
        // back below.
        Assert.Throws<InvalidOperationException>(() => model.Execute(runtime.CreateTaskExecutionContext(Time.AddHours(1))));
        var failed = Runs(runtime, model).Last();
        Assert.False(failed.Success);
        Assert.Contains(SwmmResources.SwmmRunSwmmCrashed, failed.Errors, StringComparison.Ordinal);
        // The fault series holds 1 both at the failed run's forecast time and at the cycle time.
        Assert.Equal(new[] { 1.0, 1.0 }, new[] { failed.ForecastTime, Time.AddHours(1) }.Select(t => model.FaultTimeSeries.GetDataSample(t).Value));
    }
}
