// The platform's part of a SwmmModel run: synchronises a model, configures its run and lets the scheduler run it twice.
using System.Globalization;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hosting;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.Scenario.Entities;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Execution;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Hierarchy;
using Microsoft.Extensions.Configuration;

namespace FendaVia.Influx.Swmm.Example;

/// <summary>
/// <c>run &lt;package.zip&gt; &lt;time of forecast&gt;</c>: synchronises a SwmmModel from a zipped SWMM package, saves
/// it with its flow, depth, volume and speed results enabled, gives its hourly run configuration one boundary of each
/// kind fed by generated series (rain on every catchment, inflow and the first pollutant at the first junction, a level
/// at the first outfall, a named series <c>TS_BASE</c>), a position rule on the first weir and an initial level for the
/// first storage node, then runs the scheduled task at the time of forecast and one hour later. Prints the run folders,
/// the sections written into each <c>Model.inp</c> and the results saved per element in the series the save created.
/// </summary>
public static class RunCommand
{
    /// <summary>
    /// Exit code 1 for bad arguments, 0 otherwise. A refused package is not caught here, so its
    /// exception ends the command.
    /// </summary>
    public static int Run(string[] args)
    {
        // AssumeUniversal reads a time without an offset as UTC, and AdjustToUniversal converts an
        // offset to UTC, so 2024-01-01T13:00:00+01:00 becomes 12:00 with Kind Utc.
        if (args.Length != 3 || !DateTime.TryParse(args[2], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var timeOfForecast))
        {
            Console.Error.WriteLine("usage: run <package.zip> <time of forecast, e.g. 2024-01-01T12:00:00Z>");
            return 1;
        }

        // The in-memory values are added after the JSON file, so they override the same keys in
        // appsettings.json. Each run gets a new temporary data directory, which is not deleted
        // here.
        var configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json")
            .AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Influx:DataDirectory"] = Directory.CreateTempSubdirectory("swmm-run-").FullName,
                ["ComputeNode:Profiles:Swmm5"] = "Swmm5.dll",
            })
            .Build();

        // ExecutableProfileName uses the same name as the ComputeNode:Profiles:Swmm5 key set in
        // the configuration above.
        var model = new SwmmModel
        {
            Name = "Network",
            ExecutableProfileName = "Swmm5",
            Projection = new ProjectionSystem { Name = "WGS 84 / UTM 31N", EpsgCode = 32631 },
            WriteTimeSeriesInExternalFiles = false,
            IsFlowEnabled = true,
            IsWaterDepthEnabled = true,
            IsVolumeEnabled = true,
            IsSpeedEnabled = true,
        };
        var runtime = ModuleRuntime.Start(new SwmmModule(), configuration, model, model.Projection);
        // The synchronisation result is applied to the runtime before the model is saved with its
        // result flags enabled.
        runtime.ApplySynchronizationResult(model.SynchronizeAsync(new AssetConnectorContext { AssetConnectorFileContent = File.ReadAllBytes(args[1]) }).GetAwaiter().GetResult());
        runtime.SaveEntities(model);

        // The scheduler period is one hour, the same spacing as the two executions below.
        var runConfiguration = new SwmmModelRunConfiguration
        {
            Name = "Hourly",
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
        // The run configuration goes straight into the entity store, not through SaveEntities.
        runtime.EntityStore.Entities.Add(runConfiguration);
        // Configure is an iterator, so none of its body runs until AddRange enumerates it. The
        // boundaries, the initial condition and the control group are added to runConfiguration
        // during this call, and the entities it yields go into the store.
        runtime.EntityStore.Entities.AddRange(Configure(runConfiguration, timeOfForecast));
        Console.WriteLine($"Model {model.Name}: nodes {string.Join(" ", model.ModelStructure.GetAllNodes().Select(n => n.Id))}, links {string.Join(" ", model.ModelStructure.GetAllLinks().Select(l => l.Id))}, catchments {string.Join(" ", model.ModelStructure.GetAllCatchments().Select(c => c.Id))}, pollutants {string.Join(" ", model.Pollutants.Select(p => p.Name))}");

        // One task is created and executed twice: at the time of forecast and one hour later.
        var task = runConfiguration.CreateAssociatedTask();
        foreach (var time in new[] { timeOfForecast, timeOfForecast.AddHours(1) })
        {
            Console.WriteLine($"Task at {time:yyyy-MM-dd HH:mm} UTC");
            task.Execute(runtime.CreateTaskExecutionContext(time));
        }

        // Every execution of the model is read back, whatever its time, and printed in the order
        // the repository returns them.
        foreach (var execution in runtime.ModelExecutionRepository.GetModelExecution<SwmmHydraulicModelExecution>(new ModelExecutionCriteria(model, DateTime.MinValue, DateTime.MaxValue, false)))
        {
            PrintExecution(execution);
        }

        Console.WriteLine("Results:");
        PrintResults(model.FlowTimeSeries);
        PrintResults(model.LevelTimeSeries);
        PrintResults(model.VolumeTimeSeries);
        PrintResults(model.SpeedTimeSeries);
        return 0;
    }

    /// <summary>
    /// Adds the boundaries, the rule and the initial condition for the elements of the model that have them, with
    /// series every 15 minutes from 12 hours before to 12 hours after the time of forecast; returns the rule entities.
    /// </summary>
    private static IEnumerable<IEntityBase> Configure(SwmmModelRunConfiguration runConfiguration, DateTime timeOfForecast)
    {
        // The cast requires the run configuration's model to be a SwmmModel.
        var model = (SwmmModel)runConfiguration.Model;
        var structure = model.ModelStructure;
        // Series writes 97 raw samples 15 minutes apart, with index 0 at 12 hours before the time
        // of forecast and index 96 at 12 hours after (96 × 15 min = 24 h); value receives the
        // index.
        ScalarTimeSeries Series(string name, Func<int, double> value)
        {
            var series = new ScalarTimeSeries { Name = name };
            series.SaveDataSamplesAsync(Enumerable.Range(0, 97).Select(i => InfluxDataSampleHelper.CreateRaw(timeOfForecast.AddHours(-12).AddMinutes(15 * i), value(i))).ToArray()).GetAwaiter().GetResult();
            return series;
        }

        // Appends a simulated-series input and returns the same object, so the input can be built
        // inline inside an initializer.
        T Input<T>(T input, ScalarTimeSeries series)
            where T : ModelMixedInputDouble
        {
            input.Inputs.Add(new ModelMixedInputTimeSeries(ModelInputDataSamplesTypes.Simulated, series));
            return input;
        }

        // All catchment ids share one rain boundary, joined with commas as in S1,S2; with no
        // catchments, no rain boundary is added.
        var catchments = structure.GetAllCatchments().Select(c => c.Id).ToList();
        if (catchments.Count > 0)
        {
            var rain = new RainBoundaryConfiguration { Name = "Rain" };
            // Rain repeats every 8 steps (2 hours): 0, 1, 2, 3, then four zeros.
            rain.Timeseries.Add(Input(new RainBoundaryConfigurationTimeSeries { CatchmentId = string.Join(",", catchments) }, Series("Rain", i => i % 8 < 4 ? i % 8 : 0)));
            runConfiguration.RainBoundaryConfigurations.Add(rain);
        }

        var junction = structure.GetAllNodes().FirstOrDefault(n => n.Type == NodeType.Junction);
        if (junction != null)
        {
            var inflow = new FlowBoundaryConfiguration { Name = "Inflow" };
            // Inflow rises from 0 to 0.55 in steps of 0.05 over 12 steps, then drops back to 0,
            // every 3 hours.
            inflow.FlowBoundaryConditionalTimeSeries.TimeSeriesCollection.Add(Input(new FlowBoundaryConfigurationTimeSeries { NodeId = junction.Id }, Series("Inflow", i => (i % 12) / 20.0)));
            runConfiguration.FlowBoundaryConfigurations.Add(inflow);
            // Take(1) limits the pollutant boundary to the first pollutant, at a constant
            // concentration of 25 at the inflow junction; a model with no pollutants gets none.
            foreach (var pollutant in model.Pollutants.Take(1))
            {
                runConfiguration.PollutantsBoundaryConfigurations.Add(new PollutantsBoundaryConfiguration
                {
                    PollutantBoundaryConditions = [new PollutantBoundaryCondition { NodeId = junction.Id, PollutantName = pollutant.Name, Type = PollutantInflowType.Concentration, ModelMixedInput = Input(new HydraulicModelMixedInput(), Series(pollutant.Name, _ => 25)) }],
                });
            }
        }

        // The TS_BASE boundary is added whatever the model contains, with a constant value of 1.
        runConfiguration.TimeSeriesBoundariesConfiguration.Add(new TimeSeriesBoundariesConfiguration { Name = "TS_BASE", ModelMixedInput = Input(new HydraulicModelMixedInput(), Series("Base", _ => 1)) });

        var outfall = structure.GetAllNodes().FirstOrDefault(n => n.Type == NodeType.Boundary);
        if (outfall != null)
        {
            var level = new LevelBoundaryConfiguration { Name = "Downstream level" };
            // Level cycles hourly through the outfall's ground elevation plus 0, 0.1, 0.2 and 0.3.
            level.LevelBoundaryConditionalTimeSeries.TimeSeriesCollection.Add(Input(new LevelBoundaryConfigurationTimeSeries { NodeId = outfall.Id }, Series("Level", i => outfall.GroundElevation + (0.1 * (i % 4)))));
            runConfiguration.LevelBoundaryConfigurations.Add(level);
        }

        var storage = structure.GetAllNodes().FirstOrDefault(n => n.Type == NodeType.Storage);
        if (storage != null)
        {
            var levels = new StorageWaterLevelInitialConditions();
            // The condition is named after the storage node's id and holds a constant 1.5.
            levels.Conditions.Add(new StorageWaterLevelInitialCondition { Name = storage.Id, StorageWaterLevelInput = Input(new StorageWaterLevelInitialConditionInput(), Series("Storage depth", _ => 1.5)) });
            runConfiguration.StorageWaterLevelInitialConditions.Add(levels);
        }

        var weir = structure.GetAllLinks().FirstOrDefault(l => l.Type == LinkType.Weir);
        if (weir != null)
        {
            // The group is parented to the run configuration and listed in it before anything is
            // yielded.
            var group = new SwmmModelControlRuleGroup { Name = "Gates", Parent = runConfiguration };
            runConfiguration.ControlRuleGroups.Add(group);
            // Position is the weir's upstream invert plus the roof-to-invert gap times (i % 4) /
            // 4, so it steps through four positions each hour, starting at the invert.
            var position = Series("Gate position", i => weir.UpstreamInvert + ((weir.UpstreamRoof - weir.UpstreamInvert) * (i % 4) / 4));
            // The group is yielded before the rule that names it as parent, so AddRange stores the
            // parent first.
            yield return group;
            yield return new SwmmWeirControlRule { Name = $"{weir.Id} gate", Parent = group, LinkToRegulate = weir.Id, ForcingRule = new AbsolutePositionForcingRule { TimeSeries = position } };
        }
    }

    private static void PrintExecution(SwmmHydraulicModelExecution execution)
    {
        // PreviousRunId prints as - when null; a failed execution shows its Errors text.
        Console.WriteLine($"Run {execution.Id} ({execution.RunType}, previous run {execution.PreviousRunId?.ToString(CultureInfo.InvariantCulture) ?? "-"}): {(execution.Success ? "success" : "failed: " + execution.Errors)}");
        // File names are sorted ordinally, so the listing does not depend on the order the file
        // system returns.
        Console.WriteLine($"  folder {execution.RunDirectory}: {string.Join(", ", Directory.GetFiles(execution.RunDirectory).Select(Path.GetFileName).Order(StringComparer.Ordinal))}");
        // Lines are trimmed and blank ones dropped, so headers compare exactly as [NAME] and no
        // empty lines are printed.
        var input = File.ReadAllLines(Path.Combine(execution.RunDirectory, "Model.inp")).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
        foreach (var section in new[] { "OPTIONS", "FILES", "RAINGAGES", "SUBCATCHMENTS", "OUTFALLS", "INFLOW", "CONTROLS", "TIMESERIES" })
        {
            // Takes the lines after the section header up to the next line starting with '['; a
            // section absent from the file yields no lines, and only its header is printed.
            var lines = input.SkipWhile(l => l != $"[{section}]").Skip(1).TakeWhile(l => !l.StartsWith('[')).ToList();
            if (section == "OPTIONS")
            {
                // Substring matching keeps any line that mentions one of these words, so
                // START_DATE, END_TIME and REPORT_START_TIME all pass.
                lines = lines.Where(l => new[] { "START", "END", "REPORT_STEP", "THREADS", "IGNORE_ROUTING" }.Any(o => l.Contains(o, StringComparison.Ordinal))).ToList();
            }
            else if (section == "TIMESERIES")
            {
                // Rows are grouped by their first space-separated token, the series name; each
                // group shows its row count and its first and last rows without that name.
                lines = lines.GroupBy(l => l.Split(' ')[0]).Select(g => $"{g.Key}: {g.Count()} values, {string.Join(" ", g.First().Split(' ').Skip(1))} ... {string.Join(" ", g.Last().Split(' ').Skip(1))}").ToList();
            }

            Console.WriteLine($"  [{section}]");
            lines.ForEach(l => Console.WriteLine("    " + l));
        }
    }

    private static void PrintResults(KeyValueTableTimeSeries series)
    {
        foreach (var key in series.Keys)
        {
            var samples = series.GetKeyTimeSeries(key).GetBestDataSamples(DateTime.MinValue, DateTime.MaxValue);
            // For each key, prints its best samples over all time: the count, the times of the
            // first and last sample, and every value with at most three decimals.
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0} in {1}: {2} values {3:HH:mm} to {4:HH:mm}, {5}", key, series.Name, samples.Length, samples.First().Time, samples.Last().Time, string.Join(" ", samples.Select(s => s.Value.ToString("0.###", CultureInfo.InvariantCulture)))));
        }
    }
}
