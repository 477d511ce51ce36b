using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.TimeSeries;
using Xunit;
using static FendaVia.Influx.Swmm.Tests.LegacyModels;

namespace FendaVia.Influx.Swmm.Tests;

/// <summary>
/// The module registers the pollution series of each hydrologic model with the platform's tracker when it starts; a
/// change saved on them before the hindcast makes the next run start earlier (J14).
/// </summary>
public class SwmmChangeTrackingTests
{
    [Fact]
    public async Task ChangedPollutionSampleMakesTheNextHindcastStartAtTheChange()
    {
        var (configurator, model) = await ImportHydrologic();
        var runtime = TestRuntime.Start([.. configurator.EntityStore.Entities]);
        var s1 = Entity<FendaVia.Influx.Entities.Catchment>(runtime, "S1");
        var production = PollutionConnector.GetProductionSerie(s1, Entity<Entities.Pollutant>(runtime, "TSS"));
        Assert.Equal(2, runtime.TrackerManager.Dependencies[model.Id].Length);
        Assert.Contains(production, runtime.TrackerManager.Dependencies[model.Id]);

        model.Execute(runtime.CreateTaskExecutionContext(Time));
        await production.SaveDataSamplesAsync([InfluxDataSampleHelper.CreateRaw(Time.AddMinutes(-40), 30)]);
        model.Execute(runtime.CreateTaskExecutionContext(Time.AddMinutes(5)));
        model.Execute(runtime.CreateTaskExecutionContext(Time.AddMinutes(10)));

        var hindcasts = Runs(runtime, model).Where(r => r.Forecast <= TimeSpan.Zero).ToArray();
        Assert.Equal(new[] { 60, 35, 5 }, hindcasts.Select(r => (int)r.Hindcast.TotalMinutes));
        Assert.Equal(new[] { false, false, true }, hindcasts.Select(r => File.ReadAllText(Path.Combine(r.RunDirectory, "Model.inp")).Contains("USE\tHOTSTART", StringComparison.Ordinal)));
        Assert.Null(runtime.TrackerManager.GetChanges(model.Id));
    }
}
