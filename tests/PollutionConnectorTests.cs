/*
 * Runs the pollution connector against a local pollution API server serving a fixed sample file.
 * It checks which samples land on each sub-catchment's production series and on a series named by
 * mnemonic, and how the acquisition window moves from one run to the next. It also covers how
 * saving the connector attaches production series and how a failed request leaves the connector.
 * Store builds the catchment collection, pollutant, outlet series and connector that each test
 * starts a runtime with. StartServer writes the samples to a temporary file and starts the server
 * on a free port.
 */
using System.Net;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Hosting;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Entities.Pollution;
using Lordetro.Em2s.Application.TimeSeries;
using Lordetro.Em2s.Hierarchy;
using PollutionApi;
using Xunit;

namespace FendaVia.Influx.Swmm.Tests;

/// <summary>
/// The scheduler runs the pollution connector, which saves the samples of the pollution API on the production series
/// of the catchments (J13).
/// </summary>
public class PollutionConnectorTests
{
    /// <summary>
    /// Each line holds an identifier, a UTC time and a value. The c2 line with a fourth field is
    /// stored as an invalid sample, and c2 still feeds sub-catchment C2. The lowercase outlet line
    /// never reaches the OUTLET series, and UNKNOWN matches nothing. C1 at 05:00 lies before the
    /// first window and is dropped.
    /// </summary>
    private const string Samples = """
        C1;2024-05-01T05:00:00Z;9
        C1;2024-05-01T06:00:00Z;1
        C1;2024-05-01T09:00:00Z;2
        C1;2024-05-01T12:00:00Z;3
        C1;2024-05-01T13:00:00Z;4
        C1;2024-05-01T15:00:00Z;5
        c2;2024-05-01T10:00:00Z;7;1
        c2;2024-05-01T12:02:00Z;6
        OUTLET;2024-05-01T11:00:00Z;0.5
        outlet;2024-05-01T11:30:00Z;99
        UNKNOWN;2024-05-01T11:00:00Z;8
        """;

    /// <summary>
    /// 12:05 is rounded down to the 15-minute period, so the first observed window ends at 12:00.
    /// </summary>
    private static readonly DateTime FirstRun = new DateTime(2024, 5, 1, 12, 5, 0, DateTimeKind.Utc);

    [Fact]
    public void ScheduledRunsSaveTheWindowSamplesOnTheProductionSeries()
    {
        using var server = StartServer();
        // A forecast URL is set, so the best samples also hold forecast values beyond the observed
        // window.
        var store = new Store(server, withForecast: true);
        var runtime = TestRuntime.Start(store.Entities);
        runtime.SaveEntities(store.Connector);
        // Saving the connector has attached these production series, so they are read only after
        // SaveEntities.
        var c1 = ProductionSeries(store.C1, store.Pollutant);
        var c2 = ProductionSeries(store.C2, store.Pollutant);

        store.Connector.Execute(runtime.CreateTaskExecutionContext(FirstRun));

        // Observed window 06:00-12:00 (12:05 rounded to the 15 minute period); forecast made at 06:00 over 12 hours.
        Assert.Equal(new[] { At(6), At(9), At(12) }, c1.GetDataSamples(DateTime.MinValue, DateTime.MaxValue).Select(s => s.Time));
        // The observed values 1, 2 and 3 at 06:00, 09:00 and 12:00 are followed by the forecast
        // values 4 and 5 at 13:00 and 15:00; the value 9 at 05:00 is absent.
        Assert.Equal(new[] { 1d, 2, 3, 4, 5 }, c1.GetBestDataSamples(DateTime.MinValue, DateTime.MaxValue).Select(s => s.Value));
        // The c2 sample at 12:02 is not stored yet: it falls after the 12:00 window end and is
        // taken only by the second run.
        var invalid = Assert.Single(c2.GetDataSamples(DateTime.MinValue, DateTime.MaxValue));
        Assert.Equal((At(10), 7d, false), (invalid.Time, invalid.Value, invalid.IsValid));
        Assert.Equal(new[] { 0.5 }, store.Outlet.GetDataSamples(DateTime.MinValue, DateTime.MaxValue).Select(s => s.Value));
        // The window end, 12:00, is kept as the last acquisition end, not the run time 12:05.
        Assert.Equal(At(12), store.Connector.LastAcquisitionEndTime);
        Assert.Equal(ConnectorStatus.Ended, store.Connector.Status);
        Assert.Equal(ConnectorStatus.Ended, ((IInfluxConnectorSource)c1.Source).Status);
        // A single dispatcher named after the connector receives compute requests that list the
        // three series twice, in the same order each time.
        var dispatcher = Assert.Single(runtime.ComputeDispatcherFactory.Dispatchers);
        Assert.Equal(store.Connector.Name, dispatcher.Name);
        Assert.Equal(new ITimeSeriesBase[] { c1, c2, store.Outlet, c1, c2, store.Outlet }, dispatcher.Computes.Select(c => c.TimeSeries));

        // 20:00 lies exactly on the period, so this window runs from the previous end, 12:00, to
        // 20:00.
        store.Connector.Execute(runtime.CreateTaskExecutionContext(At(20)));

        // The second window starts at the end of the first one (12:00), not 6 hours before 20:00.
        Assert.Equal(new[] { At(6), At(9), At(12), At(13), At(15) }, c1.GetDataSamples(DateTime.MinValue, DateTime.MaxValue).Select(s => s.Time));
        // 12:02 now falls in the window and is stored, while the 10:00 sample already saved
        // appears only once.
        Assert.Equal(new[] { At(10), At(12).AddMinutes(2) }, c2.GetDataSamples(DateTime.MinValue, DateTime.MaxValue).Select(s => s.Time));
        Assert.Equal(At(20), store.Connector.LastAcquisitionEndTime);
    }

    [Fact]
    public void WithoutForecastUrlOnlyObservedSamplesAreSaved()
    {
        using var server = StartServer();
        var store = new Store(server, withForecast: false);
        var runtime = TestRuntime.Start(store.Entities);
        runtime.SaveEntities(store.Connector);

        // With no forecast URL, the best samples equal the observed ones, so 13:00 and 15:00 never
        // appear.
        store.Connector.Execute(runtime.CreateTaskExecutionContext(FirstRun));

        var c1 = ProductionSeries(store.C1, store.Pollutant);
        Assert.Equal(new[] { At(6), At(9), At(12) }, c1.GetBestDataSamples(DateTime.MinValue, DateTime.MaxValue).Select(s => s.Time));
        Assert.Equal(new[] { At(6), At(9), At(12) }, c1.GetDataSamples(DateTime.MinValue, DateTime.MaxValue).Select(s => s.Time));
    }

    [Fact]
    public void SaveAttachesPollutionSeriesToTheSubCatchmentsWithoutOtherSource()
    {
        // No server is needed, because this test only saves the connector and never executes it.
        var store = new Store(null, withForecast: false);
        var other = new Catchment { Name = "C3", Parent = new CatchmentCollection { Name = "Other basin" } };
        var foreign = new ScalarTimeSeries { Name = "Measured", Source = new TimeSeriesDataConnectorSource<double>() };
        // C2 already has a series under the production tag, PRODUCTION_ followed by the pollutant
        // id, and its source is not a pollution source.
        var mapping = new AttachedScalarTimeSeriesMapping { OwnerEntity = store.C2, Tag = "PRODUCTION_" + store.Pollutant.Id, TimeSeries = foreign };
        var runtime = TestRuntime.Start(store.Entities.Append(other).Append(foreign).Append(mapping).ToArray());

        runtime.SaveEntities(store.Connector);
        var c1 = ProductionSeries(store.C1, store.Pollutant);
        // A second save must reuse the series attached by the first, which the Assert.Same checks
        // below.
        runtime.SaveEntities(store.Connector);

        Assert.Equal("TSS (Pollution)", c1.Name);
        Assert.Same(store.Connector, Assert.IsType<PollutionDataSource>(c1.Source).DataConnector);
        Assert.Same(c1, ProductionSeries(store.C1, store.Pollutant));
        // The existing foreign series stays on C2, and its source is left untouched.
        Assert.Same(foreign, ProductionSeries(store.C2, store.Pollutant));
        Assert.IsNotType<PollutionDataSource>(foreign.Source);
        // C3 belongs to another collection than the connector's catchment, so it gets no
        // production series.
        Assert.Null(ProductionSeries(other, store.Pollutant));
        // Two mappings remain: the existing one of C2 and the one added for C1; the second save
        // added none.
        Assert.Equal(2, runtime.EntityStore.GetEntities<AttachedScalarTimeSeriesMapping>().Count());

        var withoutPollutant = new Store(null, withForecast: false);
        // With the pollutant cleared, saving attaches nothing under the tag of the store's
        // pollutant.
        withoutPollutant.Connector.Pollutant = null;
        TestRuntime.Start(withoutPollutant.Entities).SaveEntities(withoutPollutant.Connector);
        Assert.Null(withoutPollutant.C1.GetAttachedScalarTimeSeries("PRODUCTION_" + withoutPollutant.Pollutant.Id));
    }

    [Fact]
    public void FailedAcquisitionFaultsAndKeepsTheWindow()
    {
        using var server = StartServer();
        var store = new Store(server, withForecast: true);
        ((PollutionApiProvider)store.Connector.Provider).BaseUrl = server.Url + "missing";
        var runtime = TestRuntime.Start(store.Entities);
        runtime.SaveEntities(store.Connector);
        var context = runtime.CreateTaskExecutionContext(FirstRun);

        // Execute rethrows the web exception after it has set the fault status and ended the
        // progress.
        var error = Assert.Throws<WebException>(() => store.Connector.Execute(context));

        Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
        Assert.Equal(ConnectorStatus.Fault, store.Connector.Status);
        // No window end is recorded, so the failed window is not skipped by the next run.
        Assert.Null(store.Connector.LastAcquisitionEndTime);
        Assert.True(context.Progress.IsEnded);
        Assert.Empty(ProductionSeries(store.C1, store.Pollutant).GetBestDataSamples(DateTime.MinValue, DateTime.MaxValue));
    }

    private static DateTime At(int hour) => new DateTime(2024, 5, 1, hour, 0, 0, DateTimeKind.Utc);

    private static ScalarTimeSeries ProductionSeries(Catchment catchment, Pollutant pollutant) => PollutionConnector.GetProductionSerie(catchment, pollutant);

    private static PollutionApiServer StartServer()
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, Samples);
        return PollutionApiServer.Start(PollutionApiServer.FindFreePort(), file);
    }

    /// <summary>
    /// A catchment collection with sub-catchments C1 and C2, a pollutant, a series of mnemonic OUTLET and the connector
    /// feeding them from the server.
    /// </summary>
    private sealed class Store
    {
        /// <summary>
        /// With a null server, the URLs reduce to the bare path strings, which is enough for tests
        /// that never execute the connector.
        /// </summary>
        public Store(PollutionApiServer server, bool withForecast)
        {
            var basin = new CatchmentCollection { Name = "Basin" };
            C1 = new Catchment { Name = "C1", Parent = basin };
            C2 = new Catchment { Name = "C2", Parent = basin };
            Pollutant = new Pollutant { Name = "TSS" };
            Connector = new PollutionConnector
            {
                Name = "Pollution",
                Catchment = basin,
                Pollutant = Pollutant,
                InfluxScheduler = new InfluxSchedulerConfiguration { Period = new PeriodSpan(15, PeriodSpanUnit.Minute) },
                Provider = new PollutionApiProvider
                {
                    BaseUrl = server?.Url + "observed",
                    ForecastUrl = withForecast ? server?.Url + "forecast" : null,
                    ForecastDuration = TimeSpan.FromHours(12),
                },
            };
            // The outlet series is fed by its mnemonic rather than as a production series, and it
            // is added to the connector's own series list.
            Outlet = new ScalarTimeSeries { Name = "Outlet", Mnemonic = "OUTLET", Source = new PollutionDataSource { DataConnector = Connector, Pollutant = Pollutant } };
            Connector.TimeSeries.Add(Outlet);
            Entities = new IEntityBase[] { basin, C1, C2, Pollutant, Outlet, Connector };
        }

        public Catchment C1 { get; }

        public Catchment C2 { get; }

        public Pollutant Pollutant { get; }

        public ScalarTimeSeries Outlet { get; }

        public PollutionConnector Connector { get; }

        public IEntityBase[] Entities { get; }
    }
}
