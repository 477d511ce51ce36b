/*
 * Assigns rain gauges to SWMM subcatchments and writes their rainfall series. ExecuteAsync reads
 * the WET_STEP option as the sampling step and collects the catchment entities under the
 * configured areas, each with its attached "Raw Rain" series. Both the area mappings and the
 * explicit time-series entries become associations of base name, inp subcatchment id and line data
 * source. Each association becomes a numbered RainGaugeLine; the RAINGAGE section is replaced by
 * these lines and SUBCATCHMENT rows are pointed at their gauge. Only gauges whose series name is
 * not already in TIMESERIES are passed on for writing.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.Swmm.Tasks;
using System.Diagnostics;
using System.Globalization;

namespace FendaVia.Influx.Swmm;

/// <summary>
/// Manages boundary conditions in the SWMM inp file
/// </summary>
internal class RainBoundariesConditionsTask
{
    /// <summary>
    /// Receives the warnings and errors traced for missing rain series, areas and gauges.
    /// </summary>
    private static readonly TraceSource Trace = Consts.CreateTraceSource();

    /// <summary>
    /// Rain gage, as defined in the "RAINGGAGE" section of the inp file
    /// </summary>
    private sealed record RainGaugeLine : IFileWritableTimeSeriesData
    {
        /// <summary>
		/// Name of this rain gage (limited to 16 characters)
        /// </summary>
        internal string Name { get; init; }

        /// <summary>
        /// Format of the data. Possible values are INTENSITY, VOLUME or CUMULATIVE (we use INTENSITY for the moment)
        /// </summary>
        internal string Format { get; init; } = "INTENSITY";

        /// <summary>
        /// Recording interval (in hours:minutes).  
        /// </summary>
        internal TimeSpan Interval { get; init; }

        /// <summary>
        /// Snow Catch Factor
        /// </summary>
        internal double SnowCatchFactor { get; init; } = 1;

        /// <summary>
        /// The input ID of the <see cref="Catchment"/> entity that will use the rain gage as a source
        /// </summary>
        internal string InpCatchmentId { get; init; }

        /// <summary>
        /// With Name "Rainfall_A 1_01", SecuredName is "Rainfall_A_1_01", the series
        /// "ts_Rainfall_A_1_01" and the file "Rainfall_A_1_01.dat".
        /// </summary>
        public string TimeSeriesName => $"ts_{SecuredName}";

        public string FileName => $"{SecuredName}.dat";

        /// <summary>
        /// SWMM does not like spaces (truncated at first space)
        /// </summary>
        internal string SecuredName => Name.Replace(" ", "_");

        public ILineDataSource LineDataSource { get; init; }

        /// <summary>
        /// RAINGAGE row: secured name, format, interval as TimeSpan text such as 00:05:00, a
        /// literal 1.0, then the TIMESERIES source name.
        /// </summary>
        public override string ToString() => $"{SecuredName} {Format} {Interval} 1.0 TIMESERIES {TimeSeriesName}";

        public string ToTimeSeriesLine() => $"{TimeSeriesName} FILE {FileName}";

        public List<string> ToTimeSeriesContent(SwmmTimeQueryOptions queryOptions, CancellationToken cancellationToken)
        {
            return LineDataSource.GetSamples(queryOptions, cancellationToken)
                .Select(sample => $"{TimeSeriesName} {sample.Time.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)} {sample.Value.ToString(CultureInfo.InvariantCulture)}")
                .ToList();
        }
    }

    /// <summary>
    /// Set by ExecuteAsync before any gauge line is built; each RainGaugeLine copies this value
    /// when created.
    /// </summary>
    internal TimeSpan Interval { get; private set; }

    public Task ExecuteAsync(RainBoundaryConfiguration configuration, BoundaryConditionContext context)
    {
        // TimeSpan.Parse throws when the option text is null or not a valid time span, so a
        // missing WET_STEP stops the task here.
        TimeSpan interval = TimeSpan.Parse(context.LoadedInpFileService.GetOptionValue("WET_STEP"), CultureInfo.InvariantCulture);

        // Must be assigned before RainGaugeLineFromName runs, since that method reads it.
        Interval = interval;
        // Declare the series from InfluxDb with Influx time range and swmm interval period
        SwmmTimeQueryOptions options = new()
        {
            Start = context.TimeQueryOptions.Start,
            End = context.TimeQueryOptions.End,
            Step = interval
        };

        // Only the Area of each configured entry is used to search for catchments.
        var areas = configuration.Areas.Select(a => a.Area);
        List<ScalarTimeSeriesForEntityCatchment> seriesForEntityCatchments = RetrieveSeriesForEntityCatchments(areas, context.ExecutionEntityStore);

        // Associate to each catchment the right rain gage and time series
        List<ModelAssociation> catchmentModelAssociations = CreateCatchmentModelAssociationsFromConfiguration(configuration, seriesForEntityCatchments);

        // Deal with RainGages (to be created from influxDb raw rain time series)
        Dictionary<string, int> countForSerieName = new();
        // One counter dictionary is shared by all associations, so repeated base names get
        // increasing suffixes _01, _02 and so on.
        List<RainGaugeLine> rainGaugeLines = catchmentModelAssociations.Select(cma => RainGaugeLineFromName(cma.BaseName, cma.ModelObjectId, countForSerieName, cma.LineDataSource)).ToList();

        List<RainGaugeLine> filteredRainGaugeLines = FilterRainGaugeLines(context.LoadedInpFileService, rainGaugeLines);

        // Uses the options built above, whose Step is the WET_STEP interval rather than the
        // context's own step.
        return context.SwmmTimeSeriesService.WriteTimeSeriesDataAsync(context.LoadedInpFileService, filteredRainGaugeLines, context.RunDirectory, options, context.WriteTimeSeriesInExternalFile, context.CancellationToken);
    }

    /// <summary>
    /// Mutates the inp file before filtering. RAINGAGE and SUBCATCHMENT get every gauge, including
    /// those whose series already exists in TIMESERIES; those gauges stay referenced, but no data
    /// is written for them.
    /// </summary>
    private List<RainGaugeLine> FilterRainGaugeLines(IInpFileService loadedInpFileService, List<RainGaugeLine> rainGaugeLines)
    {
        loadedInpFileService.ReplaceSection("RAINGAGE", rainGaugeLines.Select(l => l.ToString()));
        UpdateSubcatchmentsSection(loadedInpFileService, rainGaugeLines);
        InpLine[] inpLines = loadedInpFileService.GetLines("TIMESERIES");

        // if there is already a time series with the same name it should not be assigned once more
        var seriesAlreadyPresent = inpLines.Select(l => l["Name"]).ToList();

        return rainGaugeLines.Where(rgLine => !seriesAlreadyPresent.Contains(rgLine.TimeSeriesName))
                             .ToList();
    }

    // Some catchments from inpFile can refer to several areas
    // Example:
    //CATCHMENT_BV_ABCD1,Area 1,Area 2,Area 3
    private List<ScalarTimeSeriesForEntityCatchment> RetrieveSeriesForEntityCatchments(IEnumerable<RainArea> areas, IExecutionEntityStore executionEntityStore)
    {
        List<ScalarTimeSeriesForEntityCatchment> seriesForEntityCatchments = new();
        foreach (var area in areas)
        {
            // A catchment found under several areas is added once per area.
            foreach (FendaVia.Influx.Entities.Catchment entityCatchment in executionEntityStore.FindDescendant<FendaVia.Influx.Entities.Catchment>(area))
            {
                ScalarTimeSeries scalarTimeSeries = entityCatchment.GetAttachedScalarTimeSeries("Raw Rain");
                // A catchment without a "Raw Rain" series is still recorded, with a null
                // TimeSeries; only a warning is traced.
                if (scalarTimeSeries is null)
                {
                    Trace.TraceWarning("No Rain input found");
                }
                seriesForEntityCatchments.Add(new ScalarTimeSeriesForEntityCatchment() { EntityCatchment = entityCatchment, TimeSeries = scalarTimeSeries });
            }
        }
        return seriesForEntityCatchments;
    }

    private void UpdateSubcatchmentsSection(IInpFileService inpFileService, List<RainGaugeLine> rainGaugeLines)
    {
        InpLine[] inpLines = inpFileService.GetLines("SUBCATCHMENT");

        foreach (InpLine subcatchment in inpLines)
        {
            string inpCatchmentId = subcatchment["Name"];
            // SingleOrDefault throws if two gauges share one InpCatchmentId, for example a
            // subcatchment listed both in Mapping and in Timeseries.
            RainGaugeLine rainGaugeLine = rainGaugeLines.SingleOrDefault(r => r.InpCatchmentId == inpCatchmentId);

            if (rainGaugeLine is null)
            {
                // The subcatchment keeps its existing Rain Gage value; only an error is traced.
                Trace.TraceError("No rainGage found for " + inpCatchmentId);
            }
            else
            {
                // Uses SecuredName so the reference matches the name written in the RAINGAGE row.
                subcatchment["Rain Gage"] = rainGaugeLine.SecuredName;
            }
        }

        inpFileService.ReplaceSection("SUBCATCHMENT", inpLines.Select(l => l.ToString()));
    }

    private List<ModelAssociation> CreateCatchmentModelAssociationsFromConfiguration(RainBoundaryConfiguration configuration, List<ScalarTimeSeriesForEntityCatchment> seriesForEntityCatchments)
    {
        List<ModelAssociation> catchmentModelAssociations = new();
        foreach (RainBoundaryConfigurationAreaMapping mapping in configuration.Mapping)
        {
            string catchmentId = mapping.CatchmentId;
            string areaName = mapping.EntityAreaName;
            // Matches the entity catchment Name against EntityAreaName. SingleOrDefault throws
            // when that name was collected more than once, as happens when one catchment lies
            // under two configured areas.
            ScalarTimeSeriesForEntityCatchment scalarTimeSeriesForEntityCatchment = seriesForEntityCatchments.SingleOrDefault(s => s.EntityCatchment.Name == areaName);
            if (scalarTimeSeriesForEntityCatchment is null)
            {
                Trace.TraceWarning("No area/serie found for " + catchmentId + " / " + areaName);
            }
            else
            {
                catchmentModelAssociations.Add(new()
                {
                    BaseName = $"Rainfall_{scalarTimeSeriesForEntityCatchment.EntityCatchment.Name}",
                    LineDataSource = new RainScalarTimeSeriesLineDataSource(scalarTimeSeriesForEntityCatchment.TimeSeries),
                    ModelObjectId = catchmentId
                });
            }
        }
        // Explicit entries: CatchmentId may hold several comma-separated ids. Each trimmed id gets
        // its own association, and all of them read from the same configuration entry.
        foreach (RainBoundaryConfigurationTimeSeries configurationTimeSeries in configuration.Timeseries)
        {
            foreach (string inpCatchmentId in configurationTimeSeries.CatchmentId.Split(",", StringSplitOptions.TrimEntries)) // Legacy, should not be necessary anymore
            {
                catchmentModelAssociations.Add(new()
                {
                    BaseName = $"Rainfall_TimeSeries_{inpCatchmentId}",
                    LineDataSource = new RainModelMixedInputLineDataSource(configurationTimeSeries),
                    ModelObjectId = inpCatchmentId
                });
            }
        }


        return catchmentModelAssociations;
    }

    /// <summary>
    /// Numbering example: the first call with "Rainfall_X" yields "Rainfall_X_01" and the second
    /// "Rainfall_X_02". D2 only pads, so the hundredth gives "Rainfall_X_100".
    /// </summary>
    private RainGaugeLine RainGaugeLineFromName(string rainGaugeName, string inpCatchmentId, Dictionary<string, int> countForSerieName, ILineDataSource lineDataSource)
    {
        if (countForSerieName.Keys.Contains(rainGaugeName))
        {
            countForSerieName[rainGaugeName]++;
        }
        else
        {
            countForSerieName.Add(rainGaugeName, 1);
        }
        return new RainGaugeLine()
        {
            Name = $"{rainGaugeName}_{countForSerieName[rainGaugeName]:D2}",
            InpCatchmentId = inpCatchmentId,
            Interval = Interval,
            LineDataSource = lineDataSource
        };
    }
}
