/*
 * Points each configured level time series at an outfall in the loaded SWMM inp file, then writes
 * the series data. ExecuteAsync skips all work when a conditional time series is present and not
 * applicable at the query start. Otherwise it builds one LevelLine per configured series. It
 * rewrites the matching OUTFALL rows to a TIMESERIES stage named after the node, and then passes
 * the same lines to the time-series service with the context's query options.
 */
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.Swmm.Tasks;
using System.Globalization;

namespace FendaVia.Influx.Swmm;

/// <summary>
/// Manages boundary conditions in the SWMM inp file
/// </summary>
internal class LevelBoundariesConditionsTask
{
    /// <summary>
    /// Names come from the node id: node O1 gives file level_O1.dat, series ts_level_O1 and the
    /// line "ts_level_O1 FILE level_O1.dat".
    /// </summary>
    private sealed record LevelLine : IFileWritableTimeSeriesData
    {
        internal string NodeId { get; init; }

        public string FileName => $"level_{NodeId}.dat";

        public string TimeSeriesName => $"ts_level_{NodeId}";

        public ILineDataSource LineDataSource { get; init; }

        public string ToTimeSeriesLine() => $"{TimeSeriesName} FILE {FileName}";

        /// <summary>
        /// Each sample becomes series name, invariant-culture MM/dd/yyyy HH:mm:ss timestamp and
        /// invariant value, so the output does not depend on the machine's culture.
        /// </summary>
        public List<string> ToTimeSeriesContent(SwmmTimeQueryOptions queryOptions, CancellationToken cancellationToken)
        {
            return LineDataSource.GetSamples(queryOptions, cancellationToken)
               .Select(sample => $"{TimeSeriesName} {sample.Time.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)} {sample.Value.ToString(CultureInfo.InvariantCulture)}")
               .ToList();
        }
    }

    public async Task ExecuteAsync(LevelBoundaryConfiguration configuration, BoundaryConditionContext context)
    {
        // A null conditional series means the boundary always applies; only a non-null series that
        // is not applicable at Start skips the step.
        if (configuration.LevelBoundaryConditionalTimeSeries.ConditionalTimeSeries is not null && !configuration.LevelBoundaryConditionalTimeSeries.ConditionalTimeSeries.IsApplicable(context.TimeQueryOptions.Start))
        {
            return;
        }

        // This is a deferred query, so each enumeration builds fresh LevelLine instances from the
        // configuration.
        IEnumerable<LevelLine> levelLines = configuration.LevelBoundaryConditionalTimeSeries.TimeSeriesCollection.Select(ts =>
        {
            return new LevelLine()
            {
                NodeId = ts.NodeId,
				LineDataSource = new ModelMixedInputLineDataSource(ts)
			};
        });

        UpdateInpFile(context, levelLines);

        await context.SwmmTimeSeriesService.WriteTimeSeriesDataAsync(context.LoadedInpFileService, levelLines, context.RunDirectory
            , context.TimeQueryOptions, context.WriteTimeSeriesInExternalFile, context.CancellationToken).ConfigureAwait(false);
    }


    private void UpdateInpFile(BoundaryConditionContext context, IEnumerable<LevelLine> levelLines)
    {
        IInpFileService inpFileService = context.LoadedInpFileService;
        foreach (LevelLine levelLine in levelLines)
        {
            // For each load, modify the outfalls section
            UpdateOutfallSection(inpFileService, levelLine.NodeId, levelLine.TimeSeriesName);
        }
    }

    /// <summary>
    /// Reads the whole OUTFALL section and edits the matching line in place. It then rewrites the
    /// section from every line's ToString, and throws when the section or the node is absent.
    /// </summary>
    private void UpdateOutfallSection(IInpFileService inpFileService, string nodeId, string timeSeriesName)
    {
        InpLine[] inpLines = inpFileService.GetLines("OUTFALL");
        // A null or empty result counts as a missing section.
        if (inpLines == null || inpLines.Length == 0)
        {
            throw new NotFoundException("Outfalls section not found in the .INP file");
        }

        // If several outfalls share the name, only the first one is changed.
        InpLine outfall = inpLines.FirstOrDefault(l => l["Name"] == nodeId);
        if (outfall is null)
        {
            throw new NotFoundException($"Outfall with name {nodeId} not found in the .INP file");
        }

        outfall["Type"] = "TIMESERIES";
        outfall["Stage Data"] = GetStageDataValue(outfall, timeSeriesName);
        inpFileService.ReplaceSection("OUTFALL", inpLines.Select(l => l.ToString()));
    }

    /// <summary>
    /// Keeps a trailing NO/YES flag: for a four-column line whose Stage Data is "YES" and series
    /// ts_level_O1, the result is "ts_level_O1 YES"; otherwise it is just the series name.
    /// </summary>
    private string GetStageDataValue(InpLine inpLine, string timeSeriesName)
    {
        if (inpLine.ColumnCount == 4 && (inpLine["Stage Data"] == "NO" || inpLine["Stage Data"] == "YES"))
        {
            return $"{timeSeriesName} {inpLine["Stage Data"]}";
        }
        return timeSeriesName;
    }
}
