/*
 * Builds pump groups over pumps with and without availability series, starts a runtime with them,
 * then checks the group's computed availability samples and the validation of a group without
 * pumps.
 */
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Swmm.Entities;
using Xunit;

namespace FendaVia.Influx.Swmm.Tests;

/// <summary>
/// The platform computes a pump group's availability from its pumps' series (J17).
/// </summary>
public class PumpGroupAvailabilityTests
{
    private static readonly DateTime Start = new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Utc);

    [Fact]
    public void GroupAvailabilityIsTheSumOfThePumpsThatHaveAValue()
    {
        var model = new SwmmHydraulicModel { Name = "Network" };
        // At 10:00 P1 and P2 are both 1, giving a sum of 2. At 10:05 only P1 has a sample, so the
        // value is 1 and marked estimated. At 10:10 P1 is 0 and P2 is 1, giving 1.
        var p1 = new Pump { Name = "P1", Parent = model, AvailabilityTimeSeries = Availability((0, 1), (5, 1), (10, 0)) };
        var p2 = new Pump { Name = "P2", Parent = model, AvailabilityTimeSeries = Availability((0, 1), (10, 1)) };
        var p3 = new Pump { Name = "P3", Parent = model };
        var group = Group("G1", model, p1, p2);
        // P3 has no series, so G2 gets no samples at all, even though P1 has one.
        var withoutSeries = Group("G2", model, p1, p3);

        var runtime = TestRuntime.Start(model, p1, p2, p3, group, withoutSeries);

        var samples = group.AvailabilityTimeSeries.GetBestDataSamples(Start, Start.AddHours(1));
        Assert.Equal(new[] { Start, Start.AddMinutes(5), Start.AddMinutes(10) }, samples.Select(s => s.Time));
        Assert.Equal(new[] { 2.0, 1, 1 }, samples.Select(s => s.Value));
        Assert.Equal(new[] { false, true, false }, samples.Select(s => s.Quality.HasFlag(DataSampleQuality.Estimated)));
        Assert.Empty(withoutSeries.AvailabilityTimeSeries.GetBestDataSamples(Start, Start.AddHours(1)));
        Assert.Empty(runtime.Validate(group).Errors);
        // A group with no pumps fails validation with exactly one error.
        Assert.Equal(ObjectValidationErrorType.Error, Assert.Single(runtime.Validate(Group("G3", model)).Errors).Type);
    }

    private static PumpGroup Group(string name, SwmmHydraulicModel model, params Pump[] pumps)
    {
        var group = new PumpGroup { Name = name, Parent = model };
        foreach (var pump in pumps)
        {
            group.PumpsDependency.Add(pump);
        }

        return group;
    }

    private static ScalarTimeSeries Availability(params (int Minutes, double Value)[] samples)
    {
        var series = new ScalarTimeSeries { Name = "Availability" };
        // Sample times are given as minute offsets from Start.
        series.SaveDataSamplesAsync(samples.Select(s => DataSampleHelper.CreateRaw(Start.AddMinutes(s.Minutes), s.Value)).ToArray()).GetAwaiter().GetResult();
        return series;
    }
}
