// The platform's part of a legacy run: imports a SwmmHydraulicModel or SwmmHydrologicModel, gives it inputs and lets the scheduler run it twice.
using System.Globalization;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Configuration.Service;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hosting;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Execution;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;
using Lordetro.Em2s.Configuration.Services;
using Microsoft.Extensions.Configuration;

namespace FendaVia.Influx.Swmm.Example;

/// <summary>
/// <c>legacy-run &lt;hydraulic|hydrologic&gt; &lt;package.zip&gt; &lt;time&gt;</c>: imports a legacy model from a zipped
/// SWMM package, gives it inputs fed by generated series, then lets the scheduler run it at the time and 5 minutes later.
/// Hydraulic: depth results on every node, flow on every link, an inflow at the first junction, a level at the first
/// outfall, a dry weather flow at the second junction, the head of every storage forced at hot start and an opening
/// rule on every weir. Hydrologic: a catchment of the imported sub-catchments with their rainfall, a temperature and
/// the pollution production of every pollutant; its results are read from the binary <c>output.out</c>, and a
/// production sample changed before the second cycle makes its hindcast start at the change. Prints the run folders,
/// sections of their <c>Model.inp</c> and the samples saved per series.
/// </summary>
public static class LegacyRunCommand
{
    private static readonly string[] PrintedSections = ["OPTIONS", "FILES", "TEMPERATURE", "RAINGAGES", "OUTFALLS", "CONTROLS", "INFLOWS", "DWF", "BUILDUP", "WASHOFF"];

    public static int Run(string[] args)
    {
        // Requires exactly four arguments with args[1] as the kind. The time is parsed with the
        // invariant culture, taken as UTC when it has no offset and converted to UTC otherwise, so
        // "2024-01-01T12:00:00+01:00" becomes 11:00 UTC. Any failure prints the usage and returns
        // 1.
        if (args.Length != 4 || (args[1] != "hydraulic" && args[1] != "hydrologic")
            || !DateTime.TryParse(args[3], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var time))
        {
            Console.Error.WriteLine("usage: legacy-run <hydraulic|hydrologic> <package.zip> <time, e.g. 2024-01-01T12:00:00Z>");
            return 1;
        }

        var package = File.ReadAllBytes(args[2]);
        ModuleRuntime runtime;
        FendaVia.Influx.Entities.Model model;
        // Both model kinds are reduced to the same runtime, model, Execute delegate and series
        // list, so the two cycles and the printing below do not depend on the kind.
        Action<IInfluxTaskExecutionContext> execute;
        List<(string Owner, ITimeSeriesBase Series)> series;
        if (args[1] == "hydraulic")
        {
            var (hydraulicRuntime, hydraulicModel, hydraulicSeries) = StartHydraulic(package, time);
            (runtime, model, execute, series) = (hydraulicRuntime, hydraulicModel, hydraulicModel.Execute, hydraulicSeries);
        }
        else
        {
            var (hydrologicRuntime, hydrologicModel, hydrologicSeries) = StartHydrologic(package, time);
            (runtime, model, execute, series) = (hydrologicRuntime, hydrologicModel, hydrologicModel.Execute, hydrologicSeries);
        }

        execute(runtime.CreateTaskExecutionContext(time));
        // For the hydrologic model, the first sub-catchment and first pollutant of the model get a
        // value of 30 at 40 minutes before the time. That instant lies inside the two hours
        // already filled with 10 by StartHydrologic, so the sample differs from what was there.
        // First throws if the package has no sub-catchment or no pollutant.
        if (model is SwmmHydrologicModel hydrologic)
        {
            var catchment = hydrologic.Catchment.GetSubCatchments(runtime.EntityStore.Entities).First();
            var pollutant = runtime.EntityStore.GetEntities<Entities.Pollutant>().First(p => p.Parent?.Id == model.Id);
            PollutionConnector.GetProductionSerie(catchment, pollutant).SaveDataSamplesAsync([InfluxDataSampleHelper.CreateRaw(time.AddMinutes(-40), 30)]).GetAwaiter().GetResult();
            Console.WriteLine($"Before the second cycle: pollution production of {catchment.Name} / {pollutant.Name} changed at {time.AddMinutes(-40):HH:mm}");
        }

        // The second cycle runs 5 minutes after the first, through a new context.
        execute(runtime.CreateTaskExecutionContext(time.AddMinutes(5)));

        var runs = runtime.ModelExecutionRepository.GetModelExecution<ModelExecution>(new ModelExecutionCriteria(model, DateTime.MinValue, DateTime.MaxValue, false)).ToArray();
        foreach (var run in runs)
        {
            // The window is printed as ForecastTime minus Hindcast to ForecastTime plus Forecast;
            // with the one-hour Forecast set in StartHydraulic and StartHydrologic, a run at 12:00
            // ends at 13:00.
            Console.WriteLine($"Run {run.Id} {run.Name}: {run.ForecastTime - run.Hindcast:HH:mm} -> {run.ForecastTime + run.Forecast:HH:mm}, forecast time {run.ForecastTime:HH:mm}, {(run.Success ? "succeeded" : "failed: " + run.Errors)}");
            Console.WriteLine($"  {run.RunDirectory}: {string.Join(" ", Directory.GetFileSystemEntries(run.RunDirectory).Select(Path.GetFileName).Order())}");
        }

        // Uses the third execution in the order the repository returned them; fewer than three
        // executions throws IndexOutOfRangeException.
        Console.WriteLine($"Model.inp of run {runs[2].Id} ({runs[2].Name}):");
        PrintModelFile(Path.Combine(runs[2].RunDirectory, "Model.inp"));
        Console.WriteLine("Saved samples:");
        foreach (var (owner, timeSeries) in series)
        {
            PrintSeries(owner, timeSeries);
        }

        return 0;
    }

    /// <summary>
    /// Starts the module over a fresh data folder with the engine of <c>Swmm:Path</c>, and a hydraulic model imported from
    /// <paramref name="package"/> with its inputs around <paramref name="time"/>.
    /// </summary>
    internal static (ModuleRuntime Runtime, SwmmHydraulicModel Model, List<(string Owner, ITimeSeriesBase Series)> Series) StartHydraulic(byte[] package, DateTime time)
    {
        var projection = new ProjectionSystem { Name = "Network coordinates" };
        var model = new SwmmHydraulicModel { Name = "Network", Projection = projection, Initialization = TimeSpan.FromHours(1), Forecast = TimeSpan.FromHours(1) };
        var runtime = ModuleRuntime.Start(new SwmmModule(), Configuration(), projection, model);
        // The package is imported and its entities are applied to the runtime store. This must
        // come before the queries below, which find the imported nodes and links by their parent.
        runtime.ApplySynchronizationResult(model.SynchronizeAsync(new AssetConnectorContext { AssetConnectorFileContent = package }).GetAwaiter().GetResult());

        // Filtering on the parent Id keeps only the entities of this model.
        var nodes = runtime.EntityStore.GetEntities<NodeSwmm>().Where(n => n.Parent?.Id == model.Id).ToArray();
        var links = runtime.EntityStore.GetEntities<LinkSwmm>().Where(l => l.Parent?.Id == model.Id).ToArray();
        foreach (var node in nodes)
        {
            node.SaveDepthResults = true;
        }

        foreach (var link in links)
        {
            link.SaveFlowResults = true;
            // Capacity results are asked only for weirs and orifices.
            link.SaveCapacityResults = link is SwmmWeir || link is Orifice;
        }

        // Saving runs LinkSwmm.OnSaveInfluxEntity, which creates or deletes each embedded result
        // series to match its Save flag. The link series read after this line depend on that, so
        // this save must stay before them.
        runtime.SaveEntities([.. nodes, .. links]);

        // junctions[0] below throws if the package holds no junction.
        var junctions = nodes.OfType<Junction>().ToArray();
        // Inflow values cycle through i % 3: i=0 gives 0, 1 gives 0.1, 2 gives 0.2, 3 gives 0
        // again.
        model.InjectionNodes.Add(new SwmmInjectionNode { Node = junctions[0], TimeSeries = Series(runtime, "Inflow " + junctions[0].Name, time, i => 0.1 * (i % 3)) });
        if (junctions.Length > 1)
        {
            model.SwmmDryWeatherFlows.Add(new SwmmDryWeatherFlow { Node = junctions[1], Value = 0.05 });
        }

        // Take(1) limits the level input to the first outfall, held at 0.2 above its invert
        // (invert 10 gives 10.2).
        foreach (var outfall in nodes.OfType<Outfall>().Take(1))
        {
            model.InjectionNodesLevels.Add(new SwmmInjectionNode { Node = outfall, TimeSeries = Series(runtime, "Level " + outfall.Name, time, i => outfall.InvertElevation + 0.2) });
        }

        foreach (var storage in nodes.OfType<StorageUnit>())
        {
            storage.HeadForceTimeSeries = new SwmmHotStartForcingInput { TimeSeries = Series(runtime, "Head " + storage.Name, time, i => 2.5) };
        }

        foreach (var weir in links.OfType<SwmmWeir>())
        {
            // One input object serves as both the hindcast and forecast input of the rule. Its
            // values alternate 0.5 at even indexes and 0.75 at odd ones.
            var opening = new DynamicRuleInputTimeSeries();
            opening.Inputs.Add(new SwmmForcingInput { TimeSeries = Series(runtime, "Opening " + weir.Name, time, i => 0.5 + 0.25 * (i % 2)) });
            // The rule is added straight to the entity store rather than through SaveEntities.
            runtime.EntityStore.Entities.Add(new WeirRule { Name = "Opening " + weir.Name, Parent = model, Link = weir, HindcastInput = opening, ForecastInput = opening });
        }

        var series = new List<(string, ITimeSeriesBase)>();
        series.AddRange(nodes.Select(n => (n.Name, (ITimeSeriesBase)n.SimulationDepthTimeSeries)));
        series.AddRange(links.Select(l => (l.Name, (ITimeSeriesBase)l.SimulationFlowTimeSeries)));
        // Capacity series are listed only for links whose flag was set above, so the list matches
        // the series created by the save.
        series.AddRange(links.Where(l => l.SaveCapacityResults).Select(l => (l.Name, (ITimeSeriesBase)l.SimulationCapacityTimeSeries)));
        return (runtime, model, series);
    }

    private static (ModuleRuntime Runtime, SwmmHydrologicModel Model, List<(string Owner, ITimeSeriesBase Series)> Series) StartHydrologic(byte[] package, DateTime time)
    {
        var collection = new CatchmentCollection { Name = "Catchment" };
        var rainfall = new HydrologyModel { Name = "Rainfall" };
        var model = new SwmmHydrologicModel { Name = "Catchments", Catchment = collection, RainfallModel = rainfall, EnablePollution = true, UseBinaryOutput = true, Initialization = TimeSpan.FromHours(1), Forecast = TimeSpan.FromHours(1) };
        // The catchment collection and rainfall model start together with the hydrologic model
        // that refers to them.
        var runtime = ModuleRuntime.Start(new SwmmModule(), Configuration(), collection, rainfall, model);
        runtime.ApplySynchronizationResult(model.SynchronizeAsync(new AssetConnectorContext { AssetConnectorFileContent = package }).GetAwaiter().GetResult());

        // The observed temperature falls 0.1 per sample: i=0 gives 4, i=48 gives -0.8.
        model.TemperatureTimeSeries = new SwmmMixedInput();
        model.TemperatureTimeSeries.Inputs.Add(new ModelMixedInputTimeSeries(ModelInputDataSamplesTypes.Observed, Series(runtime, "Air temperature", time, i => 4 - 0.1 * i)));
        // ToArray takes a snapshot before the loop adds catchments and outputs to the same store.
        // Each sub-catchment gets a catchment in the collection, a model output tying its tag to
        // that catchment, and a rainfall output whose rain cycles 0, 1, 2, 3.
        foreach (var subcatchment in runtime.EntityStore.GetEntities<Subcatchment>().Where(s => s.Parent?.Id == model.Id).ToArray())
        {
            var catchment = new FendaVia.Influx.Entities.Catchment { Name = subcatchment.Name, Parent = collection };
            runtime.EntityStore.Entities.Add(catchment);
            runtime.EntityStore.Entities.Add(new HydrologyModelOutput { Name = subcatchment.Name, Parent = model, SubCatchmentTag = subcatchment.Name, SubCatchment = catchment });
            runtime.EntityStore.Entities.Add(new HydrologyModelOutput { Name = "Rain " + subcatchment.Name, Parent = rainfall, SubCatchmentTag = subcatchment.Name, FlowTimeSeries = Series(runtime, "Rain " + subcatchment.Name, time, i => i % 4) });
        }

        var pollutants = runtime.EntityStore.GetEntities<Entities.Pollutant>().Where(p => p.Parent?.Id == model.Id).ToArray();
        // One pollution connector per imported pollutant is saved in the same call as the model.
        runtime.SaveEntities([.. pollutants.Select(p => new PollutionConnector { Name = "Pollution " + p.Name, Catchment = collection, Pollutant = p }), model]);

        var series = new List<(string, ITimeSeriesBase)>();
        series.AddRange(model.GetModelOutputs(runtime.EntityStore.Entities).Select(o => (o.Name, (ITimeSeriesBase)o.FlowTimeSeries)));
        foreach (var catchment in collection.GetSubCatchments(runtime.EntityStore.Entities))
        {
            foreach (var pollutant in pollutants)
            {
                // Every catchment and pollutant pair gets a production of 10 over the full four
                // hours of samples. The change written in Run later replaces one of these samples.
                PollutionConnector.GetProductionSerie(catchment, pollutant).SaveDataSamplesAsync(Samples(time, i => 10)).GetAwaiter().GetResult();
                series.Add((catchment.Name, model.GetPollutantSerie(catchment, pollutant)));
            }

            series.Add((catchment.Name, model.GetSnowDepthSerie(catchment)));
        }

        // The scheduler's runtime loads the configured store; the module registers the pollution series with the
        // tracker when it starts.
        return (ModuleRuntime.Start(new SwmmModule(), Configuration(), [.. runtime.EntityStore.Entities]), model, series);
    }

    /// <summary>
    /// The example's configuration with a fresh data folder, so that run folders of earlier invocations are not reused,
    /// and the engine's path resolved from the example's folder (the engine is built beside it).
    /// </summary>
    private static IConfiguration Configuration()
    {
        // The builder is kept so that Swmm:Path can be read from appsettings.json before the
        // in-memory override is added.
        var builder = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json");
        // The in-memory source is added last, so its keys override the JSON ones. Each call
        // creates its own temp folder, so the two Start calls in StartHydrologic get different
        // data folders. A relative Swmm:Path is resolved against the base directory, an absolute
        // one is kept, and a missing key makes GetFullPath throw.
        return builder
            .AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Influx:DataDirectory"] = Directory.CreateTempSubdirectory("swmm-legacy-").FullName,
                ["Swmm:Path"] = Path.GetFullPath(builder.Build()["Swmm:Path"], AppContext.BaseDirectory),
            })
            .Build();
    }

    /// <summary>
    /// Samples are saved before the series is added to the store, and the series is returned so the
    /// caller can wire it as an input.
    /// </summary>
    private static ScalarTimeSeries Series(ModuleRuntime runtime, string name, DateTime time, Func<int, double> value)
    {
        var series = new ScalarTimeSeries { Name = name };
        series.SaveDataSamplesAsync(Samples(time, value)).GetAwaiter().GetResult();
        runtime.EntityStore.Entities.Add(series);
        return series;
    }

    /// <summary>
    /// A sample every 5 minutes from 2 hours before to 2 hours after <paramref name="time"/>.
    /// </summary>
    private static DataSample<double>[] Samples(DateTime time, Func<int, double> value)
    {
        // 49 samples from index 0 at -120 minutes to index 24 at the time and index 48 at +120
        // minutes. The value function receives the index, not the time.
        return Enumerable.Range(0, 49).Select(i => InfluxDataSampleHelper.CreateRaw(time.AddMinutes(5 * i - 120), value(i))).ToArray();
    }

    private static void PrintModelFile(string path)
    {
        // With section still null, lines before the first header are skipped, since
        // PrintedSections does not contain null.
        string section = null;
        var seriesLines = new SortedDictionary<string, int>(StringComparer.Ordinal);
        foreach (var line in File.ReadAllLines(path).Where(l => !string.IsNullOrWhiteSpace(l)))
        {
            if (line.StartsWith('['))
            {
                // The header line itself is not skipped; it falls through and is printed when its
                // section is listed.
                section = line.Trim('[', ']');
            }
            else if (section == "TIMESERIES")
            {
                // TIMESERIES lines are only counted by their first token (the series name) and
                // never printed. The ordinal SortedDictionary orders the summary by name.
                var name = line.Split('\t', ' ')[0];
                seriesLines[name] = seriesLines.GetValueOrDefault(name) + 1;
                continue;
            }

            if (PrintedSections.Contains(section))
            {
                Console.WriteLine("  " + line.Replace('\t', ' '));
            }
        }

        // Prints one summary entry per series name, each with its count of data lines.
        Console.WriteLine("  [TIMESERIES] " + string.Join(", ", seriesLines.Select(s => $"{s.Key} ({s.Value} values)")));
    }

    private static void PrintSeries(string owner, ITimeSeriesBase series)
    {
        // The cast throws InvalidCastException for a series that is not a TimeSeriesBase<double>.
        var values = (TimeSeriesBase<double>)series;
        var observed = values.GetDataSamples(DateTime.MinValue, DateTime.MaxValue);
        Console.WriteLine($"  {owner} / {values.Name}: observed {Format(observed)}");
        // Each stored forecast time gets its own line with its forecast samples.
        foreach (var forecastTime in values.ForecastTimes)
        {
            Console.WriteLine($"    forecast {forecastTime:HH:mm}: {Format(values.GetForecastDataSamples(forecastTime))}");
        }
    }

    private static string Format(DataSample<double>[] samples)
    {
        // Values are shown once each, in order of first appearance: samples 0, 0.1, 0.2, 0 print
        // as "0 0.1 0.2". The format "0.###" drops trailing zeros.
        return samples.Length == 0
            ? "none"
            : $"{samples.Length} samples {samples[0].Time:HH:mm}..{samples[^1].Time:HH:mm}, values {string.Join(" ", samples.Select(s => s.Value.ToString("0.###", CultureInfo.InvariantCulture)).Distinct())}";
    }
}
