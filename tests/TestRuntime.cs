using FendaVia.Em2s;
using FendaVia.Influx.Hosting;
using Microsoft.Extensions.Configuration;
using Xunit;

// The platform's environment (InfluxEnvironment.DataDirectory, the module's SwmmEnvironment) is process-wide and each
// runtime sets it when it starts, so the tests start their runtimes one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FendaVia.Influx.Swmm.Tests;

/// <summary>
/// Starts <see cref="SwmmModule"/> in the platform stand-in's runtime, as the platform does.
/// </summary>
internal static class TestRuntime
{
    public static IConfiguration Configuration(params (string Key, string Value)[] settings)
    {
        var values = new Dictionary<string, string>
        {
            ["Swmm:RemoteNodeAddress"] = "localhost",
            ["Influx:DataDirectory"] = Directory.CreateTempSubdirectory().FullName,
            ["Swmm:Path"] = Path.Combine(AppContext.BaseDirectory, "Swmm5"),
            ["ComputeNode:Profiles:Swmm5"] = "Swmm5.dll",
        };
        foreach (var (key, value) in settings)
        {
            values[key] = value;
        }

        return new ConfigurationBuilder().AddInMemoryCollection(values).Build();
    }

    public static ModuleRuntime Start(params IEntityBase[] entities)
    {
        return ModuleRuntime.Start(new SwmmModule(), Configuration(), entities);
    }
}
