/*
 * Builds the FLOW rows of the SWMM INFLOW section for a run, together with their time series.
 * ExecuteAsync first collects the DrainFlow series attached to every descendant catchment of the
 * configured catchment entities. It then pairs each configured node mapping with one of those
 * series. When the conditional block applies at the run start, it also adds the configured series
 * for each listed node. Each pairing becomes an InflowLine, which supplies the INFLOW row, the
 * series name, the file reference and the sample lines; the rows are merged into the loaded inp
 * file in memory before the same lines go to the time series service.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Em2s.Core.TimeSeries;
using System.Diagnostics;
using System.Globalization;
using FendaVia.Influx.Core;
using FendaVia.Influx.Model.Hydraulic;

namespace FendaVia.Influx.Swmm.Tasks
{
    internal class InflowBoundaryConditionTask
    {
        /// <summary>
        /// The associations are materialised once with ToList, so the same InflowLine instances
        /// feed both the in-memory row update and the series writer.
        /// </summary>
        public async Task ExecuteAsync(
            FlowBoundaryConfiguration configuration,
            BoundaryConditionContext context)
        {
            // Every configured catchment contributes all of its descendant catchments, so one
            // configured parent can yield many entries.
            var seriesForEntityCatchments 
                = this.RetrieveSeriesByEntityCatchment(configuration.Catchments, context.ExecutionEntityStore);
            
            var inflowLines = this.CreateCatchmentModelAssociationsFromConfiguration(configuration, seriesForEntityCatchments, context.TimeQueryOptions)
                .Select(cma => this.InflowLineFromName(cma.BaseName, cma.LineDataSource))
                .ToList();


            // The rows are updated before writing, and both steps receive the same list, so each
            // row's Time Series column and the series handed to the writer come from the same
            // InflowLine.
            this.UpdateInpFileInMemory(context, inflowLines);
          

            // WriteTimeSeriesInExternalFile and the cancellation token are passed through
            // unchanged from the context.
            await context.SwmmTimeSeriesService.WriteTimeSeriesDataAsync(
                    context.LoadedInpFileService,
                    inflowLines,
                    context.RunDirectory,
                    context.TimeQueryOptions,
                    context.WriteTimeSeriesInExternalFile,
                    context.CancellationToken)
                .ConfigureAwait(false);

        }

        private void UpdateInpFileInMemory(BoundaryConditionContext boundaryConditionContext, List<InflowLine> inflowLines)
        {
            // indexedColumnsToReplace is built but never passed on; only idColumnKeys and
            // columnsToReplace reach the section update.
            InpColumnKey[] indexedColumnsToReplace = new[]
            {
                new InpColumnKey("Time Series", InpFileMapper.GetColumnDetails("INFLOW", "Time Series").Index),
                new InpColumnKey("SFactor", InpFileMapper.GetColumnDetails("INFLOW", "SFactor").Index)
            };
            InpColumnKey[] idColumnKeys = new[]
            {
                new InpColumnKey("INFLOW", "Node"),
                new InpColumnKey("INFLOW", "Consistuent")
            };
            InpColumnKey[] columnsToReplace = new[]
            {
                new InpColumnKey("INFLOW", "Time Series"), new InpColumnKey("INFLOW", "SFactor")
            };
            // Rows are matched on Node together with the constituent. A second FLOW row for the
            // same node updates the first one, so only Time Series and SFactor change and the
            // pollutant rows on that node stay untouched.
            boundaryConditionContext.LoadedInpFileService.AddOrUpdateColumnsToSection(
                "INFLOW",
                inflowLines.Select(l => l.ToInpLine()),
                idColumnKeys,
                columnsToReplace);
        }

        /// <summary>
        /// A null name becomes an empty string, which gives the file name inflow_.dat and the
        /// series name ts_inflow_.
        /// </summary>
        private InflowLine InflowLineFromName(string? inflowName, ILineDataSource lineDataSource)
        {
            return new InflowLine
            {
                Name = inflowName ?? "",
                LineDataSource = lineDataSource
            };
        }


        /// <summary>
        /// Catchment mappings come first and configured series after, so one node can appear twice
        /// in the result. Because FLOW rows are matched on Node, the later entry overwrites the
        /// earlier one.
        /// </summary>
        private List<ModelAssociation> CreateCatchmentModelAssociationsFromConfiguration(
            FlowBoundaryConfiguration configuration,
            List<ScalarTimeSeriesForEntityCatchment> seriesForEntityCatchments,
            SwmmTimeQueryOptions timeQueryOptions)
        {
            List<ModelAssociation> catchmentModelAssociations = new List<ModelAssociation>();
            foreach (var catchmentMapping in configuration.Mapping)
            {
                string nodeId = catchmentMapping.NodeId;
                string catchmentName = catchmentMapping.EntityCatchmentName;
                // SingleOrDefault throws InvalidOperationException if two retrieved catchments
                // share this name, for example when the same descendant is reached from two
                // configured catchments. A name with no match yields null.
                var modeledCatchmentSeries = seriesForEntityCatchments
                    .SingleOrDefault(s => s.EntityCatchment.Name == catchmentName);
                // A mapping whose catchment was not retrieved is skipped with a warning and
                // produces no row.
                if (modeledCatchmentSeries == null)
                {
                    Trace.TraceWarning($"No area/serie found for {nodeId} / {catchmentName}");
                    continue;
                }
              
                catchmentModelAssociations.Add(new ModelAssociation()
                {
                    BaseName = nodeId ?? "",
                    LineDataSource = new ScalarTimeSeriesLineDataSource(modeledCatchmentSeries.TimeSeries),
                    ModelObjectId = nodeId
                });
            }

            // The configured series are added when the block exists and either has no condition or
            // its condition holds at the query start. The check is made once for the run start,
            // not per sample.
            if (configuration.FlowBoundaryConditionalTimeSeries != null
                && (configuration.FlowBoundaryConditionalTimeSeries.ConditionalTimeSeries == null ||
                    configuration.FlowBoundaryConditionalTimeSeries.ConditionalTimeSeries.IsApplicable(timeQueryOptions
                        .Start)))
            {
                foreach (var flowBoundaryConfigurationTimeSeries in configuration.FlowBoundaryConditionalTimeSeries
                             .TimeSeriesCollection)
                {
                    // NodeId may list several nodes, for example "N1,N2", and each gets its own
                    // row backed by the same series. Spaces around the commas are trimmed, so
                    // "N1, N2" gives the nodes N1 and N2.
                    string[] nodes = flowBoundaryConfigurationTimeSeries.NodeId.Split(",", StringSplitOptions.TrimEntries);
                    // Split keeps empty entries, so a trailing comma as in "N1," also adds a row
                    // whose node name is empty.
                    foreach (string node in nodes)
                    {
                        // Each node gets its own data source object, but all of them read the same
                        // configured series entry.
                        catchmentModelAssociations.Add(new ModelAssociation()
                        {
                            BaseName = node ?? "",
                            LineDataSource =
                                new ModelMixedInputLineDataSource(flowBoundaryConfigurationTimeSeries),
                            ModelObjectId = node
                        });
                    }
                }
            }

            return catchmentModelAssociations;
        }

        /// <summary>
        /// Returns one entry per descendant Catchment found under each configured entity, in the
        /// order the store yields them.
        /// </summary>
        private List<ScalarTimeSeriesForEntityCatchment> RetrieveSeriesByEntityCatchment(IEnumerable<InfluxEntity> catchments, IExecutionEntityStore executionEntityStore)
        {
            List<ScalarTimeSeriesForEntityCatchment> seriesForEntityCatchments = new();
            foreach (var catchment in catchments)
            {
                var handledCatchments =
                    executionEntityStore
                        .FindDescendant<FendaVia.Influx.Entities.Catchment>(catchment);
                foreach (var handledCatchment in handledCatchments)
                {
                    var drainFlowSerie = handledCatchment.GetAttachedScalarTimeSeries("DrainFlow");
                    // A missing DrainFlow series only raises a warning; the entry is still added
                    // with a null TimeSeries, so a mapping to that catchment still finds it at
                    // SingleOrDefault.
                    if (drainFlowSerie == null)
                    {
                        Trace.TraceWarning("No drain flow input found");
                    }

                    seriesForEntityCatchments.Add(new()
                    {
                        EntityCatchment = handledCatchment,
                        TimeSeries = drainFlowSerie
                    });
                }
            }

            return seriesForEntityCatchments;
        }


        /// <summary>
        /// Describes one FLOW row for a node; its derived names tie the INFLOW row, the series
        /// declaration and the data file together.
        /// </summary>
        private sealed record InflowLine : IFileWritableTimeSeriesData
        {
            /// <summary>
            /// These defaults make each row a direct FLOW inflow scaled by 1.0 with no baseline or
            /// pattern; ExecuteAsync sets only Name and LineDataSource.
            /// </summary>
            internal string Constituent { get; init; } = "FLOW";
            internal string Type { get; init; } = "FLOW";
            internal string MFactor { get; init; } = "1.0";
            internal string SFactor { get; init; } = "1.0";
            internal string Baseline { get; init; } = string.Empty;
            internal string Pattern { get; init; } = string.Empty;

            internal string Name { get; set; }

            public ILineDataSource LineDataSource { get; set; }

            /// <summary>
            /// Only spaces are replaced, so "Node 7" gives "Node_7". Names that differ only by a
            /// space versus an underscore map to the same row, series and file.
            /// </summary>
            internal string SecuredName => Name.Replace(" ", "_");

            public string FileName => $"inflow_{SecuredName}.dat";

            public string TimeSeriesName => $"ts_inflow_{SecuredName}";
            
            public InpLine ToInpLine()
            {
                // The integer is the column position in the INFLOW row, from Node at 0 to Pattern
                // at 7. The Node column carries SecuredName, so the row key uses underscores as
                // well.
                return new InpLine(new Dictionary<InpColumnKey, string>
                {
                    { new InpColumnKey("Node", 0), SecuredName },
                    { new InpColumnKey("Consistuent", 1), Constituent },
                    { new InpColumnKey("Time Series", 2), TimeSeriesName },
                    { new InpColumnKey("Type", 3), Type },
                    { new InpColumnKey("MFactor", 4), MFactor },
                    { new InpColumnKey("SFactor", 5), SFactor },
                    { new InpColumnKey("Baseline", 6), Baseline },
                    { new InpColumnKey("Pattern", 7), Pattern }
                });
            }

            /// <summary>
            /// For node N1 this returns "ts_inflow_N1 FILE inflow_N1.dat".
            /// </summary>
            public string ToTimeSeriesLine()
            {
                return  $"{TimeSeriesName}{' '}" +
                       $"{"FILE"}{' '}" +
                       $"{FileName}";
            }

            public List<string> ToTimeSeriesContent(SwmmTimeQueryOptions queryOptions, CancellationToken cancellationToken)
            {
                
                // Each sample becomes one line made of the series name, the time as month/day/year
                // on a 24-hour clock, then the value. The invariant culture keeps 0.25 written as
                // "0.25" whatever the machine's locale.
                return LineDataSource.GetSamples(queryOptions, cancellationToken)
                    .Select(sample =>
        
                        $"{TimeSeriesName}{' '}" +
                        $"{sample.Time.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)}{' '}" +
                        $"{sample.Value.ToString(CultureInfo.InvariantCulture)}"
                    )
                    .ToList();
            }
        }

        
    }

}
