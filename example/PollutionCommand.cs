// The platform's part of pollution data acquisition: saves a pollution connector and runs it as the scheduler does.
using System.Globalization;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Hosting;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Entities.Pollution;
using Lordetro.Em2s.Application.TimeSeries;
using Lordetro.Em2s.Hierarchy;
using Microsoft.Extensions.Configuration;
using PollutionApi;

namespace FendaVia.Influx.Swmm.Example;

/// <summary>
/// <c>pollution &lt;data file&gt;</c>: starts the pollution API replacement on 127.0.0.1 with the samples of the data file,
/// saves a connector of the sub-catchments C1 and C2 and of the series OUTLET, runs it at 2024-05-01 12:05 and 20:00 UTC
/// and prints after each run the URLs it called and the samples saved per series.
/// </summary>
public static class PollutionCommand
{
    /// <summary>
    /// Both times carry DateTimeKind.Utc, which Format relies on, since it appends a literal Z
    /// without converting.
    /// </summary>
    private static readonly DateTime[] RunTimes =
    {
        new DateTime(2024, 5, 1, 12, 5, 0, DateTimeKind.Utc),
        new DateTime(2024, 5, 1, 20, 0, 0, DateTimeKind.Utc),
    };

    public static int Run(string[] args)
    {
        // args[0] is the command word, so exactly one more argument, the data file, is accepted.
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: pollution <data file>");
            return 1;
        }

        var configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json")
            .Build();

        // The using declaration keeps the server running for the whole command and disposes it
        // when Run returns, after both runs.
        using var server = PollutionApiServer.Start(PollutionApiServer.FindFreePort(), args[1]);
        Console.WriteLine($"Pollution API on {server.Url} ({server.SampleCount} samples from {args[1]})");

        var basin = new CatchmentCollection { Name = "Basin" };
        var catchments = new[] { new Catchment { Name = "C1", Parent = basin }, new Catchment { Name = "C2", Parent = basin } };
        var pollutant = new Pollutant { Name = "TSS" };
        // The observed and forecast URLs are appended directly to server.Url, with no separator
        // added here.
        var connector = new PollutionConnector
        {
            Name = "Pollution",
            Catchment = basin,
            Pollutant = pollutant,
            InfluxScheduler = new InfluxSchedulerConfiguration { Period = new PeriodSpan(15, PeriodSpanUnit.Minute) },
            Provider = new PollutionApiProvider
            {
                BaseUrl = server.Url + "observed",
                ForecastUrl = server.Url + "forecast",
                ForecastDuration = TimeSpan.FromHours(12),
            },
        };
        // The outlet series is tied to the connector twice: through its PollutionDataSource and
        // through connector.TimeSeries.
        var outlet = new ScalarTimeSeries { Name = "Outlet", Mnemonic = "OUTLET", Source = new PollutionDataSource { DataConnector = connector, Pollutant = pollutant } };
        connector.TimeSeries.Add(outlet);
        var runtime = ModuleRuntime.Start(new SwmmModule(), configuration, basin, catchments[0], catchments[1], pollutant, outlet, connector);

        // The connector is saved before the per-catchment series are looked up and before any run.
        runtime.SaveEntities(connector);
        // Entries keep the order C1, C2, then the outlet. The Saved line takes only the first
        // catchments.Length entries, so it leaves the outlet out, while each run prints all three.
        var series = catchments.Select(c => (Owner: c.Name, Series: PollutionConnector.GetProductionSerie(c, pollutant))).Append((Owner: "mnemonic OUTLET", Series: outlet)).ToArray();
        Console.WriteLine($"Saved {connector.Name}: " + string.Join(", ", series.Take(catchments.Length).Select(s => $"'{s.Series.Name}' on {s.Owner} ({s.Series.Source.GetType().Name})")));

        foreach (var time in RunTimes)
        {
            var context = runtime.CreateTaskExecutionContext(time);
            connector.Execute(context);
            Console.WriteLine($"Run at {Format(time)}: {connector.Status}, last acquisition end {Format(connector.LastAcquisitionEndTime.Value)}");
            // Only progress messages containing the server URL, compared ordinally, are echoed;
            // all other progress text is hidden.
            foreach (var message in context.Progress.Messages.Where(m => m.Contains(server.Url, StringComparison.Ordinal)))
            {
                Console.WriteLine("  " + message);
            }

            foreach (var (owner, timeSeries) in series)
            {
                var observed = timeSeries.GetDataSamples(DateTime.MinValue, DateTime.MaxValue);
                var best = timeSeries.GetBestDataSamples(DateTime.MinValue, DateTime.MaxValue);
                // Forecast lists the best samples that are not among the observed ones. Except
                // also drops duplicates and depends on how the samples compare for equality.
                Console.WriteLine($"  {timeSeries.Name} on {owner}: observed {Samples(observed)}; forecast {Samples(best.Except(observed))}");
            }
        }

        return 0;
    }

    /// <summary>
    /// Example: 2024-05-01 20:00 UTC prints as 2024-05-01 20:00Z.
    /// </summary>
    private static string Format(DateTime time) => time.ToString("yyyy-MM-dd HH:mm'Z'", CultureInfo.InvariantCulture);

    private static string Samples(IEnumerable<DataSample<double>> samples)
    {
        // Each sample prints as time=value in invariant culture, such as 12:15=3.5, with (invalid)
        // appended when IsValid is false.
        var text = string.Join(" ", samples.Select(s => string.Create(CultureInfo.InvariantCulture, $"{s.Time:HH:mm}={s.Value}{(s.IsValid ? string.Empty : "(invalid)")}")));
        // An empty sample set prints as a single dash rather than as nothing.
        return text.Length == 0 ? "-" : text;
    }
}
