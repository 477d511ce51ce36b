/*
 * Writes pollutant inflow rows into the SWMM INFLOW section and produces their time series.
 * ExecuteAsync keeps the configured pollutant conditions that apply at the run start and turns
 * each into a PollutantLine backed by its model input. It merges those rows into the loaded inp
 * file in memory, then hands the same lines to the time series service. Rows are keyed on node
 * plus constituent, the same key the flow task uses, so a pollutant row and a FLOW row on one node
 * stay distinct.
 */
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Swmm.Configuration;
using System.Globalization;

namespace FendaVia.Influx.Swmm.Tasks
{
    internal class PollutantBoundaryConditionTask
    {
        public async Task ExecuteAsync(
            PollutantsBoundaryConfiguration configuration,
            BoundaryConditionContext boundaryConditionContext)
        {
            // A null configuration, a null list or an empty list returns before the inp file is
            // changed or any series is written.
            if (configuration == null || configuration.PollutantBoundaryConditions == null || configuration.PollutantBoundaryConditions.Count == 0)
            {
                return;
            }
            
            // A condition with no ConditionalTimeSeries is always active; the others are tested
            // once against the run start time.
            var activePollutantConditions = configuration.PollutantBoundaryConditions
                .Where(condition =>
                    condition.ConditionalTimeSeries == null ||
                    condition.ConditionalTimeSeries.IsApplicable(boundaryConditionContext.TimeQueryOptions.Start))
                .ToList();
            
            // Type maps Concentration to CONCEN and every other value to MASS. ScalingFactor goes
            // to MFactor in the invariant culture, so 0.5 becomes "0.5", while SFactor keeps its
            // default of 1.0.
            var pollutantLines = activePollutantConditions
                .Select(condition => new PollutantLine
                {
                    LineDataSource = new ModelMixedInputLineDataSource(condition.ModelMixedInput),
                    Node = condition.NodeId,
                    Pollutant = condition.PollutantName,
                    Type = condition.Type == PollutantInflowType.Concentration
                        ? "CONCEN"
                        : "MASS",
                    MFactor = condition.ScalingFactor.ToString(CultureInfo.InvariantCulture),
                })
                .ToList();

            this.UpdateInpFileInMemory(boundaryConditionContext, pollutantLines);
            

            await boundaryConditionContext.SwmmTimeSeriesService.WriteTimeSeriesDataAsync(
                    boundaryConditionContext.LoadedInpFileService,
                    pollutantLines,
                    boundaryConditionContext.RunDirectory,
                    boundaryConditionContext.TimeQueryOptions,
                    boundaryConditionContext.WriteTimeSeriesInExternalFile,
                    boundaryConditionContext.CancellationToken)
                .ConfigureAwait(false);
        }
        
        private void UpdateInpFileInMemory(BoundaryConditionContext boundaryConditionContext, List<PollutantLine> pollutantLines)
        {
            InpColumnKey[] idColumnKeys = new[]
            {
                new InpColumnKey("INFLOW", "Node"),
                new InpColumnKey("INFLOW", "Consistuent")
            };
            // Every column other than the two key columns is listed for replacement, whereas the
            // flow task lists only Time Series and SFactor.
            InpColumnKey[] columnsToReplace = new[]
            {
                new InpColumnKey("INFLOW", "Time Series"), 
                new InpColumnKey("INFLOW", "MFactor"), 
                new InpColumnKey("INFLOW", "SFactor"), 
                new InpColumnKey("INFLOW", "Type"), 
                new InpColumnKey("INFLOW", "Baseline"), 
                new InpColumnKey("INFLOW", "Pattern")
            };
            boundaryConditionContext.LoadedInpFileService.AddOrUpdateColumnsToSection(
                "INFLOW",
                pollutantLines.Select(l => l.ToInpLine()),
                idColumnKeys,
                columnsToReplace);
        }

        private sealed record PollutantLine : IFileWritableTimeSeriesData
        {
            /// <summary>
            /// Built from the raw Node, so spaces stay in the file and series names while the Node
            /// column uses SecuredName. For pollutant TSS of type CONCEN on node N1 it gives
            /// TSS_CONCEN_N1, the series ts_TSS_CONCEN_N1 and the file TSS_CONCEN_N1.dat.
            /// </summary>
            private string BaseFileName => $"{Pollutant}{"_"}{Type}{"_"}{Node}";
            
            internal string Node { get; init; }
            
            internal string Pollutant { get; init; }
            
            internal string Type { get; init; }
            
            internal string MFactor { get; init; }
            
            /// <summary>
            /// SFactor defaults to 1.0 and Pattern and Baseline to empty; ExecuteAsync never sets
            /// them.
            /// </summary>
            internal string SFactor { get; init; } = "1.0";
            
            internal string Pattern { get; init; } = string.Empty;
            
            internal string Baseline { get; init; } = string.Empty;

            public string TimeSeriesName => $"ts_{this.BaseFileName}";

            internal string SecuredName => Node.Replace(" ", "_");
            
            public string FileName => this.BaseFileName + ".dat";

            public ILineDataSource LineDataSource { get; init; }
            
            /// <summary>
            /// Uses the same eight column positions as the flow row, but the Consistuent column
            /// holds the pollutant name instead of FLOW, which keeps the key distinct from the
            /// node's FLOW row.
            /// </summary>
            public InpLine ToInpLine()
            {
                return new InpLine(new Dictionary<InpColumnKey, string>
                {
                    { new InpColumnKey("Node", 0), SecuredName },
                    { new InpColumnKey("Consistuent", 1), Pollutant },
                    { new InpColumnKey("Time Series", 2), TimeSeriesName },
                    { new InpColumnKey("Type", 3), Type },
                    { new InpColumnKey("MFactor", 4), MFactor },
                    { new InpColumnKey("SFactor", 5), SFactor },
                    { new InpColumnKey("Baseline", 6), Baseline },
                    { new InpColumnKey("Pattern", 7), Pattern }
                });
            }
            /// <summary>
            /// Declares the series as read from FileName, for example "ts_TSS_CONCEN_N1 FILE
            /// TSS_CONCEN_N1.dat".
            /// </summary>
            public string ToTimeSeriesLine()
            {
                return  $"{TimeSeriesName}{' '}" +
                       $"{"FILE"}{' '}" +
                       $"{FileName}";
            }
            
            /// <summary>
            /// Sample lines follow the same layout as the flow series: series name, invariant
            /// month/day/year 24-hour time, then invariant value.
            /// </summary>
            public List<string> ToTimeSeriesContent(SwmmTimeQueryOptions queryOptions, CancellationToken cancellationToken)
            {
                return LineDataSource.GetSamples(queryOptions, cancellationToken)
                    .Select(sample =>
                        $"{TimeSeriesName}{' '}" +
                        $"{sample.Time.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)}{' '}" +
                        $"{sample.Value.ToString(CultureInfo.InvariantCulture)}")
                    .ToList();
            }
        }
    }
}
