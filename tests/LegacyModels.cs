using System.IO.Compression;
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

namespace FendaVia.Influx.Swmm.Tests;

/// <summary>
/// Legacy models imported from small SWMM packages as the platform's asset connector does (J9), with the inputs the
/// legacy jobs read.
/// </summary>
internal static class LegacyModels
{
    /// <summary>
    /// A sewer network J1 -C1- J2 -W1- J3 -C2- O1, with a storage ST1 draining into J1 through OR1 under a local rule;
    /// J1 and J2 are connected to the 2D surface. The last section ends with a blank line, as the reader needs.
    /// </summary>
    public const string Network = """
        [TITLE]
        Legacy sewer network

        [OPTIONS]
        FLOW_UNITS CMS
        INFILTRATION HORTON
        FLOW_ROUTING DYNWAVE
        LINK_OFFSETS DEPTH
        START_DATE 01/01/2024
        START_TIME 00:00:00
        END_DATE 01/01/2024
        END_TIME 06:00:00
        REPORT_STEP 00:05:00
        WET_STEP 00:05:00
        DRY_STEP 00:05:00
        ROUTING_STEP 0:00:30

        [JUNCTIONS]
        J1 10 3 0.5 0 0
        J2 9 3 0.4 0 0
        J3 8.5 2.5 0.3 0 0

        [OUTFALLS]
        O1 8 FREE NO

        [STORAGE]
        ST1 9 3 0.2 FUNCTIONAL 10 0.5 100 0 0

        [CONDUITS]
        C1 J1 J2 100 0.013 0 0.1 0.2 0
        C2 J3 O1 80 0.013 0 0 0.1 0

        [ORIFICES]
        OR1 ST1 J1 SIDE 0 0.65 NO 0

        [WEIRS]
        W1 J2 J3 TRANSVERSE 0.5 3.33 NO 0 0 YES

        [XSECTIONS]
        C1 CIRCULAR 1 0 0 0 1
        C2 CIRCULAR 0.8 0 0 0 1
        W1 RECT_OPEN 1.2 2 0 0
        OR1 RECT_CLOSED 0.5 0.5 0 0

        [CONTROLS]
        ;;###RULE_PUMP_GROUP
        ;;###RULE_LOCAL
        RULE R1
        IF NODE ST1 DEPTH > 2
        THEN ORIFICE OR1 SETTING = 0.5
        ;;###RULE_DYNAMIC

        [COORDINATES]
        J1 1000 2000
        J2 1100 2000
        J3 1150 2000
        O1 1230 2000
        ST1 950 2050

        [TAGS]
        Node J1 CONNECT2D
        Node J2 CONNECT2D


        """;

    /// <summary>
    /// Two sub-catchments S1 and S2 draining to J1, and the pollutant TSS.
    /// </summary>
    public const string Catchments = """
        [TITLE]
        Legacy catchments

        [OPTIONS]
        FLOW_UNITS CMS
        INFILTRATION HORTON
        START_DATE 01/01/2024
        START_TIME 00:00:00
        END_DATE 01/01/2024
        END_TIME 06:00:00
        REPORT_STEP 00:05:00
        WET_STEP 00:05:00
        DRY_STEP 00:15:00

        [RAINGAGES]
        G1 INTENSITY 0:05 1.0 TIMESERIES TS1

        [SUBCATCHMENTS]
        S1 G1 J1 1.5 25 100 0.5 0
        S2 G1 J1 2 40 120 0.8 0

        [SUBAREAS]
        S1 0.01 0.1 0.05 0.05 25 OUTLET
        S2 0.01 0.1 0.05 0.05 25 OUTLET

        [INFILTRATION]
        S1 3 0.5 4 7 0
        S2 3 0.5 4 7 0

        [JUNCTIONS]
        J1 10 3 0 0 0

        [POLLUTANTS]
        TSS MG/L 0 0 0 0 NO * 0 0 0

        [COORDINATES]
        J1 1000 2000


        """;

    /// <summary>
    /// The time of the first run.
    /// </summary>
    public static readonly DateTime Time = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// The configurator's part: a catchment of two sub-catchments with their rainfall, a hydrologic model imported from
    /// <see cref="Catchments"/> with pollution and temperature, its pollution connector; then saved.
    /// </summary>
    public static async Task<(ModuleRuntime Runtime, SwmmHydrologicModel Model)> ImportHydrologic()
    {
        var collection = new CatchmentCollection { Name = "Catchment" };
        var rainfall = new HydrologyModel { Name = "Rainfall" };
        var model = new SwmmHydrologicModel { Name = "Catchments", Catchment = collection, RainfallModel = rainfall, EnablePollution = true, UseBinaryOutput = true, Initialization = TimeSpan.FromHours(1), Forecast = TimeSpan.FromHours(1) };
        var runtime = TestRuntime.Start(collection, rainfall, model);
        runtime.ApplySynchronizationResult(await model.SynchronizeAsync(new AssetConnectorContext { AssetConnectorFileContent = Package(("catchments.inp", Catchments)) }));
        model.TemperatureTimeSeries = new SwmmMixedInput();
        model.TemperatureTimeSeries.Inputs.Add(new ModelMixedInputTimeSeries(ModelInputDataSamplesTypes.Observed, Series(runtime, "Air temperature", i => 4 - 0.1 * i)));
        foreach (var name in new[] { "S1", "S2" })
        {
            var catchment = new FendaVia.Influx.Entities.Catchment { Name = name, Parent = collection };
            runtime.EntityStore.Entities.Add(catchment);
            runtime.EntityStore.Entities.Add(new HydrologyModelOutput { Name = name, Parent = model, SubCatchmentTag = name, SubCatchment = catchment });
            runtime.EntityStore.Entities.Add(new HydrologyModelOutput { Name = "Rain " + name, Parent = rainfall, SubCatchmentTag = name, FlowTimeSeries = Series(runtime, "Rain " + name, i => i % 4) });
        }

        var tss = Entity<Entities.Pollutant>(runtime, "TSS");
        runtime.SaveEntities(new PollutionConnector { Name = "Pollution", Catchment = collection, Pollutant = tss }, model);
        foreach (var catchment in collection.GetSubCatchments(runtime.EntityStore.Entities))
        {
            await PollutionConnector.GetProductionSerie(catchment, tss).SaveDataSamplesAsync(Samples(i => 10));
        }

        return (runtime, model);
    }

    /// <summary>
    /// A hydraulic model (1 h initialization and forecast) imported from <see cref="Network"/>.
    /// </summary>
    public static async Task<(ModuleRuntime Runtime, SwmmHydraulicModel Model)> ImportHydraulic()
    {
        var projection = new ProjectionSystem { Name = "WGS 84" };
        var model = new SwmmHydraulicModel { Name = "Network", Projection = projection, Initialization = TimeSpan.FromHours(1), Forecast = TimeSpan.FromHours(1) };
        var runtime = TestRuntime.Start(projection, model);
        runtime.ApplySynchronizationResult(await model.SynchronizeAsync(new AssetConnectorContext { AssetConnectorFileContent = Package(("network.inp", Network)) }));
        return (runtime, model);
    }

    /// <summary>
    /// The executions of a model, in order.
    /// </summary>
    public static SwmmModelExecution<TModel>[] Runs<TModel>(ModuleRuntime runtime, TModel model) where TModel : FendaVia.Influx.Entities.Model, ISwmmModel
    {
        return runtime.ModelExecutionRepository.GetModelExecution<SwmmModelExecution<TModel>>(new ModelExecutionCriteria(model, DateTime.MinValue, DateTime.MaxValue, false)).ToArray();
    }

    /// <summary>
    /// A grid cell over the longitudes <paramref name="west"/> to <paramref name="east"/> (the coordinates of the
    /// network, taken as longitude and latitude by a projection without coordinate system).
    /// </summary>
    public static SpatialGridCell Cell(int column, double west, double east)
    {
        return new SpatialGridCell { Column = column, Row = 0, Vertices = [new Location(1900, west), new Location(1900, east), new Location(2100, east), new Location(2100, west)] };
    }

    /// <summary>
    /// The entity of the store named <paramref name="name"/>.
    /// </summary>
    public static T Entity<T>(ModuleRuntime runtime, string name) where T : EntityBase
    {
        return runtime.EntityStore.GetEntities<T>().Single(e => e.Name == name);
    }

    /// <summary>
    /// A series in the store with the <see cref="Samples"/> of <paramref name="value"/>.
    /// </summary>
    public static ScalarTimeSeries Series(ModuleRuntime runtime, string name, Func<int, double> value)
    {
        var series = new ScalarTimeSeries { Name = name };
        series.SaveDataSamplesAsync(Samples(value)).GetAwaiter().GetResult();
        runtime.EntityStore.Entities.Add(series);
        return series;
    }

    /// <summary>
    /// A sample every 5 minutes from 2 hours before to 2 hours after <see cref="Time"/>.
    /// </summary>
    public static DataSample<double>[] Samples(Func<int, double> value)
    {
        return Enumerable.Range(0, 49).Select(i => InfluxDataSampleHelper.CreateRaw(Time.AddMinutes(5 * i - 120), value(i))).ToArray();
    }

    /// <summary>
    /// A zip of the given files.
    /// </summary>
    public static byte[] Package(params (string Name, string Text)[] files)
    {
        using var stream = new MemoryStream();
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            foreach (var (name, text) in files)
            {
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write(text);
            }
        }

        return stream.ToArray();
    }
}
