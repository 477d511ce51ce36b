/*
 * Reads one SWMM run's result file, turns the link, node and subcatchment results into time series
 * samples, optionally builds gridded spatial fields from node results, and saves them all.
 * SaveReportData drives the work: it reads results for the run window, hands each result kind to a
 * ConvertResultsToSamples overload, and collects the returned series. Every raw series goes
 * through FilterResult, which applies the model's forecast filter and snaps dates onto the report
 * step, before link or node entities turn it into samples. Saving splits each series at
 * run.ForecastTime into observed and forecast parts, and in async mode first deletes what the run
 * window already holds. All methods share the run, the execution context and the parent progress
 * task given to the constructor; subcatchments are converted in parallel into one locked list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.ComputeManager.Client;
using FendaVia.Em2s;
using FendaVia.Em2s.Core;
using FendaVia.Em2s.Core.Connectors;
using FendaVia.Em2s.Runtime.Abstractions;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Project;
using FendaVia.Influx.Swmm.Project.Model;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.Configuration.Abstractions;
using Lordetro.Em2s.Application.TimeSeries;
using Outfall = FendaVia.Influx.Swmm.Project.Model.Outfall;
using Pollutant = FendaVia.Influx.Swmm.Entities.Pollutant;

namespace FendaVia.Influx.Swmm.Execution;

/// <summary>
/// Bound to one run: the model, its start, end and forecast times, and the progress task are fixed
/// at construction and read by every conversion.
/// </summary>
internal class SwmmRunReader
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        private readonly SwmmRun run;
        private readonly IInfluxTaskExecutionContext context;

        /// <summary>
        /// Parent progress task; the link and node conversions open sub-tasks under it, and
        /// SaveReportData ends it once everything is saved.
        /// </summary>
        private readonly TaskProgress task;

        public SwmmRunReader(SwmmRun run, IInfluxTaskExecutionContext context, TaskProgress task)
        {
            this.run = run;
            this.context = context;
            this.task = task;
        }

        /// <summary>
        /// Order matters here: results are read and converted first, spatial fields are built next,
        /// and only then are old samples deleted and new ones written. A failure before the save
        /// block therefore leaves stored data untouched.
        /// </summary>
        public void SaveReportData(string filename, IResultReader reader)
        {
            SwmmModule.SwmmTraceSource.TraceInformation(SwmmResources.SwmmRunReadingReport, run.Model.Name);

            // The reader is given the run's start and end times, so only results inside that
            // window come back.
            var results = reader.Read(filename, run.StartTime, run.EndTime);

            var samples = new List<TimeSeriesDataSamples<double>>();

            // Each result kind is picked out of the mixed result list by type; the AddRange order
            // below makes links save first, then nodes, then subcatchments.
            var linksResult = ConvertResultsToSamples(results.OfType<LinkResult>().ToArray());
            var nodesResult = ConvertResultsToSamples(results.OfType<NodeResult>().ToArray());
            var subcatchmentResult = ConvertResultsToSamples(results.OfType<SubcatchmentResult>().ToArray());

            samples.AddRange(linksResult);
            samples.AddRange(nodesResult);
            samples.AddRange(subcatchmentResult);

            //delete empty sample
            samples = samples.Where(e => e != null).ToList();

            // Process Spatial Oupout.
            var spatialResult = new List<TimeSeriesDataSamples<SpatialField>>();

            // Spatial fields are built only for hydraulic models that declare at least one spatial
            // output; other model types skip this block entirely.
            if (run.Model is SwmmHydraulicModel hydraulicModel && hydraulicModel.SpatialOutputs is { Length: > 0 })
            {
                var spatialTask = task.CreateSubTask(SwmmResources.ReadingLinkResults);
                TraceSource.TraceInformation(SwmmResources.ProcessSpatialResult);
                spatialTask.ReportOperation(SwmmResources.ProcessSpatialResult);

                // The spatial path takes node results straight from the reader, without
                // FilterResult, so its dates and values are the unfiltered ones.
                var nodeResults = results.OfType<NodeResult>().ToArray();
                var spatialResultSample = ProcessSpatialResults(nodeResults, hydraulicModel, spatialTask);
                spatialResult.AddRange(spatialResultSample);
                spatialTask.ReportEnd();
            }

            // Save results
            var asyncmode = InfluxAsyncQueryOptions.SimulationId != null;
            // Async mode is chosen when InfluxAsyncQueryOptions.SimulationId is set; the
            // dispatcher lives until the end of this block, after every series has been appended
            // to it.
            using (var dispatcher = context.ComputeDispatcherFactory.Create(task.Name, asyncmode))
            {
                if (asyncmode)
                {
                    // Each target series is cleared between run start and end before the new
                    // samples are written, so the new run replaces the previous one over that
                    // window; scalar and spatial series are cleared in two separate calls.
                    var samplesDeleteCriteria = new TimeSeriesDataSamplesDeletionCriteria();
                    samplesDeleteCriteria.TimeSeries.AddRange(samples.Select(t =>
                        new TimeSeriesDataSamplesDeletion(t.TimeSeries, new DataSamplesDeletionCriteria(run.StartTime, run.EndTime))));

                    DeleteDataSamples(samplesDeleteCriteria);

                    var spatialSamplesDeleteCriteria = new TimeSeriesDataSamplesDeletionCriteria();
                    spatialSamplesDeleteCriteria.TimeSeries.AddRange(spatialResult.Select(t =>
                        new TimeSeriesDataSamplesDeletion(t.TimeSeries, new DataSamplesDeletionCriteria(run.StartTime, run.EndTime))));

                    DeleteDataSamples(spatialSamplesDeleteCriteria);
                }

                // Each series is saved and fully awaited before it is handed to the dispatcher
                // with the run's forecast time, so the dispatcher only sees data that is already
                // stored.
                foreach (var outputDataSamples in samples)
                {
                    SaveSamplesAsync(outputDataSamples).GetAwaiter().GetResult();
                    dispatcher.AppendObservedAndForecastCompute(outputDataSamples.DataSamples, run.ForecastTime, outputDataSamples.TimeSeries);
                }

                foreach (var output in spatialResult)
                {
                    SaveSamplesAsync(output).GetAwaiter().GetResult();
                    dispatcher.AppendObservedAndForecastCompute(output.DataSamples, run.ForecastTime, output.TimeSeries);
                }
            }

            task.ReportEnd();

            SwmmModule.SwmmTraceSource.TraceInformation(SwmmResources.SwmmRunSucceed, run.Model.Name);
        }

        /// <summary>
        /// Splits at run.ForecastTime: a sample exactly at the forecast time counts as observed.
        /// Example: with forecast 12:00 and samples at 11:00, 12:00 and 13:00, the first two are
        /// saved as observed and 13:00 goes into a forecast issued at 12:00. An empty part is not
        /// written at all.
        /// </summary>
        private async Task SaveSamplesAsync<TSample>(TimeSeriesDataSamples<TSample> sample)
        {
            // Both queries are deferred, so each one is enumerated again by Any and by ToArray.
            var observedSamples = sample.DataSamples.Where(ds => ds.Time <= run.ForecastTime);
            var forecastDataSamples = sample.DataSamples.Where(ds => ds.Time > run.ForecastTime);

            if (observedSamples.Any())
                await sample.TimeSeries.SaveDataSamplesAsync(observedSamples.ToArray()).ConfigureAwait(false);

            if (forecastDataSamples.Any())
            {
                var fDataSamples = new ForecastDataSamples<TSample>(new Forecast(run.ForecastTime), forecastDataSamples.ToArray());
                await sample.TimeSeries.SaveForecastDataSamplesAsync(fDataSamples)
                    .ConfigureAwait(false);
            }
        }


        /// <summary>
        /// Resolves the time series manager from the service provider on each call and blocks until
        /// deletion finishes. It deletes one series at a time and passes no cancellation token, so
        /// run cancellation does not interrupt it.
        /// </summary>
        public DeletedDataSamplesResult DeleteDataSamples(TimeSeriesDataSamplesDeletionCriteria criteria)
        {
            var timeSeriesManager = context.ServiceProvider.GetService<ITimeSeriesManager>();
            var deleteOptions = new TimeSeriesDataSamplesDeletionOptions { MaxDegreeOfParallelism = 1 };

            return timeSeriesManager.DeleteDataSamplesAsync(criteria, deleteOptions, CancellationToken.None).GetAwaiter().GetResult();
        }

        #region Spatial Output

        /// <summary>
        /// Keeps only node tags marked 2D or connected to 2D and returns an empty list when there
        /// are none, before any progress is reported. Node coordinates are matched to these tags by
        /// name; when the model has a projection, each project coordinate is first converted to
        /// WGS, with its longitude and latitude passed as the x and y inputs.
        /// </summary>
        internal static List<SwmmLocalizableResult> GetSpatialResults(NodeResult[] nodeResults, SwmmProject project, SwmmSpatialHydraulicOuput output, ProjectionSystem projection, TaskProgress task)
        {
            var tags = project.Tags.Where(e => e.Type == SwmmElementType.NODE && (e.Is2D || e.IsConnect2D)).ToArray();

            if (tags.Length == 0)
                return [];

            TraceSource.TraceInformation(SwmmResources.SpatialNodesFound.FormatInvariantCulture(tags.Length));

            task.ReportProgress(5, SwmmResources.SpatialNodesFound.FormatInvariantCulture(tags.Length));

            var coordinates = project.Coordinates.ToList();

            if (projection != null)
            {
                coordinates = [];
                foreach (var projectCoordinate in project.Coordinates)
                {
                    // The converted location is stored latitude first, which is the order the
                    // Coordinates constructor takes here.
                    var location = projection.ConvertToWgs(projectCoordinate.Longitude, projectCoordinate.Latitude);
                    coordinates.Add(new Coordinates(projectCoordinate.NameId, location.Latitude, location.Longitude));
                }
            }

            var items = coordinates
                .Join(tags, c => c.NameId, t => t.Name, (coordinate, tag) => new
                {
                    Tag = tag,
                    Location = new Location(coordinate.Latitude, coordinate.Longitude)
                })
                .ToList();

            foreach (var outfall in project.ProjectNodes.OfType<Outfall>())
            {
                var itemToRemove = items.SingleOrDefault(e => !e.Tag.IsConnect2D && !e.Tag.Is2D && e.Tag.Name == outfall.NameId);

                if (itemToRemove != null)
                    items.Remove(itemToRemove);
            }


            // Inner join by node name: tagged nodes with no result are dropped, and each kept node
            // carries only the samples for this output's type.
            var spatialNodesResultPoint = items.Join(nodeResults, item => item.Tag.Name, result => result.Name,
                    (item, result) => new SwmmLocalizableResult
                    {
                        Name = item.Tag.Name,
                        Location = item.Location,
                        Samples = result.GetSamples(output.OutputType).ToList()
                    })
                .ToList();

            TraceSource.TraceInformation(SwmmResources.SpatialNodesWithResultsFound.FormatInvariantCulture(spatialNodesResultPoint.Count));

            task.ReportProgress(15, SwmmResources.SpatialNodesWithResultsFound.FormatInvariantCulture(spatialNodesResultPoint.Count));

            return spatialNodesResultPoint;
        }

        /// <summary>
        /// Only child links of the run's model with at least one save flag are used; the inner join
        /// by name skips results whose link is not saved and pairs a result with every link sharing
        /// its name. For each pair, a fresh LinkResult gets filtered flow, depth, capacity and
        /// pollutant series, and the link entity turns it into the series to save.
        /// </summary>
        internal IEnumerable<TimeSeriesDataSamples<double>> ConvertResultsToSamples(LinkResult[] results)
        {
            var samples = new List<TimeSeriesDataSamples<double>>();

            var task = this.task.CreateSubTask(SwmmResources.ReadingLinkResults);

            //load result entities with name
            var entities = context.EntityStore
                .Entities
                .Where(l => l.Parent != null && l.Parent.Id == run.Model.Id)
                .OfType<LinkSwmm>();

            // The pollutant query is deferred and is run again by ToArray for every link below.
            var savedLinks = entities.Where(e => e.SaveCapacityResults || e.SaveDepthResults || e.SaveFlowResults || e.SavePollutantResults);

            var pollutant = context.EntityStore
                .Entities
                .Where(l => l.Parent != null && l.Parent.Id == run.Model.Id)
                .OfType<Pollutant>();

            var nameToLinkResult = results.Join(savedLinks, result => result.Name, link => link.Name,
                    (result, link) => new { Result = result, Link = link, Name = link.Name })
                .ToArray();

            for (int index = 0; index < nameToLinkResult.Length; index++)
            {
                context.CancellationToken.ThrowIfCancellationRequested();
                var result = nameToLinkResult[index];
                var linkResult = new LinkResult(result.Name);

                linkResult.Flow.AddRange(FilterResult(result.Name, result.Result.Flow));
                linkResult.Depth.AddRange(FilterResult(result.Name, result.Result.Depth));
                // Capacity is filtered in discrete mode, so beyond the first filter boundary only
                // the changes in its value are kept, not averages.
                linkResult.Capacity.AddRange(FilterResult(result.Name, result.Result.Capacity, true));

                foreach (var p in result.Result.Pollutants)
                {
                    var pol = new PollutantResult(p.Name);
                    pol.Samples.AddRange(FilterResult(result.Name, p.Samples));
                    linkResult.Pollutants.Add(pol);
                }

                var computeResults = result.Link.ProcessLinkResult(context, linkResult, pollutant.ToArray());
                samples.AddRange(computeResults);

                // Progress runs from 90 to 100 and is scaled by the number of raw results, not
                // joined pairs. Example: 4 results at index 2 report 95.
                task.ReportProgress(90 + ((double)index / results.Length) * 10);
            }

            task.ReportEnd();
            return samples;
        }

        /// <summary>
        /// Parses the model file once and builds one spatial series per declared output. Each
        /// output gets an equal slice of the 15 to 100 progress range. Example: with two outputs
        /// the first fills 15 to 57.5 and the second 57.5 to 100. An empty node result array
        /// returns no series.
        /// </summary>
        internal TimeSeriesDataSamples<SpatialField>[] ProcessSpatialResults(NodeResult[] nodeResults, SwmmHydraulicModel hydraulicModel, TaskProgress task)
        {
            var spatialResult = new List<TimeSeriesDataSamples<SpatialField>>();

            //No geographic data
            if (nodeResults.Length == 0)
                return spatialResult.ToArray();

            var project = ProjectReader.Read(run.Model.FileContent);

            var outputIndex = 0;

            foreach (var output in hydraulicModel.SpatialOutputs)
            {
                context.CancellationToken.ThrowIfCancellationRequested();

                TraceSource.TraceInformation(SwmmResources.ProcessingSpatialOutput.FormatInvariantCulture(output.SpatialTimeSeries.Name));
                task.ReportProgress(15 + (outputIndex * 85.0) / hydraulicModel.SpatialOutputs.Length, SwmmResources.SpatialNodesWithResultsFound.FormatInvariantCulture(output.SpatialTimeSeries.Name));

                var progressStart = 15 + outputIndex * 85.0 / hydraulicModel.SpatialOutputs.Length;
                var progressEnd = 15 + (outputIndex + 1) * 85.0 / hydraulicModel.SpatialOutputs.Length;
                // Called once per output, so the tag filtering and coordinate conversion are
                // repeated for each one.
                var spatialNodeResults = GetSpatialResults(nodeResults, project, output, hydraulicModel.Projection, task);
                var samples = CreateSpatialField(spatialNodeResults, output, task, progressStart, progressEnd);

                spatialResult.Add(new TimeSeriesDataSamples<SpatialField>(output.SpatialTimeSeries, samples));

                outputIndex++;
            }

            return spatialResult.ToArray();
        }

        /// <summary>
        /// Builds one grid per date and places each node's values in the cell whose polygon
        /// contains it. The dates come from the first node's samples only, so every other node must
        /// carry the same dates for the dictionary lookups to succeed. Grid size is the output
        /// grid's columns by rows.
        /// </summary>
        internal DataSample<SpatialField>[] CreateSpatialField(List<SwmmLocalizableResult> spatialNodeResults, SwmmSpatialHydraulicOuput output, TaskProgress task, double progressStart, double progressEnd)
        {
            if (spatialNodeResults.Count == 0)
                return [];

            var gridOutput = output.SpatialTimeSeries.SpatialGrid as SpatialGridInflux;

            var outputDictionary = spatialNodeResults[0]
                .Samples
                .GroupBy(e => e.Date)
                .ToDictionary(e => e.Key, a => new SpatialField(gridOutput.Columns, gridOutput.Rows));


            var i = 0;

            // Fill the spatial grid with the result. Find the result incell and keep in memory it to remove it from list
            foreach (var cell in gridOutput.Cells)
            {
                context.CancellationToken.ThrowIfCancellationRequested();

                task.ReportProgress(progressStart + (i * (progressEnd - progressStart)) / gridOutput.Cells.Length);
                var detection = new PolygonDetection(cell.Vertices);

                var points = spatialNodeResults
                    .Where(e => detection.IsPointInPolygon(e.Location))
                    .ToList();

                if (points.Count == 1)
                {
                    foreach (var value in points[0].Samples)
                    {
                        context.CancellationToken.ThrowIfCancellationRequested();
                        outputDictionary[value.Date][cell.Column, cell.Row] = value.Value;
                    }
                    // Removing the matched node means no later cell can claim it, and each cell
                    // tests fewer nodes. This also empties the list the caller passed in.
                    spatialNodeResults.Remove(points[0]);
                }
                else if (points.Count > 0)
                {
                    var message = SwmmResources.MultipleNodeInCell.FormatInvariantCulture(cell.Column, cell.Row,
                        string.Join("-", points.Select(e => e.Name)));

                    TraceSource.TraceWarning(message);

                    var point = points.First();
                    foreach (var value in point.Samples)
                    {
                        context.CancellationToken.ThrowIfCancellationRequested();
                        outputDictionary[value.Date][cell.Column, cell.Row] = value.Value;
                    }
                    spatialNodeResults.Remove(point);
                }

                i++;
            }

            // Each date's grid becomes one raw data sample.
            return outputDictionary.Select(field => InfluxDataSampleHelper.CreateRaw(field.Key, field.Value)).ToArray();
        }

        #endregion

        #region Convert values to Sample

        /// <summary>
        /// Empty input returns an empty array. The model is read as a hydrologic model; child
        /// hydrology outputs, subcatchments and pollutants are loaded once and shared by all
        /// parallel iterations. Each subcatchment always yields a runoff entry, which may be null;
        /// snow depth and pollutants are added only when a catchment matches its trimmed name,
        /// ignoring case. Results arrive in no fixed order, and nulls are dropped at the end.
        /// </summary>
        internal TimeSeriesDataSamples<double>[] ConvertResultsToSamples(SubcatchmentResult[] results)
        {
            if (results.Length == 0)
                return [];

            List<TimeSeriesDataSamples<double>> samples = [];
            var swmmModel = run.Model as SwmmHydrologicModel;

            var hydroOutputs = context.EntityStore.Entities.Where(e => e.Parent != null && e.Parent.Id == run.Model.Id).OfType<HydrologyModelOutput>().ToList();
            var catchments = swmmModel.Catchment.GetSubCatchments(context.EntityStore.Entities);
            var pollutants = context.EntityStore.GetChildren<Pollutant>(run.Model);

            var parallelOptions = InfluxEnvironment.GetParallelOptions(context.Simulation);

            // Parallelism comes from the simulation's options; every write to the shared list is
            // locked because List is not thread-safe.
            System.Threading.Tasks.Parallel.ForEach(results, parallelOptions, reportSubcatchment =>
            {
                context.CancellationToken.ThrowIfCancellationRequested();

                // Create samples for each subcatchment result in parallel
                TimeSeriesDataSamples<double> runOffSamples = GetRunOffSamples(reportSubcatchment, hydroOutputs);
                lock (samples)
                {
                    samples.Add(runOffSamples);
                }

                var catchment = catchments.SingleOrDefault(e => e.Name.Equals(reportSubcatchment.Name.Trim(), StringComparison.InvariantCultureIgnoreCase));

                if (catchment == null)
                    return;

                // Create samples for each subcatchment result.
                TimeSeriesDataSamples<double> snowDepthSamples = GetSnowDepthSamples(reportSubcatchment, swmmModel, catchment);
                lock (samples)
                {
                    samples.Add(snowDepthSamples);
                }

                // Create samples for each subcatchment result.
                var pollutantSamples = GetPollutantSamples(reportSubcatchment, swmmModel, pollutants, catchment);
                lock (samples)
                {
                    samples.AddRange(pollutantSamples);
                }
            });

            // Checked again after the loop so a cancellation requested during the last iterations
            // still stops the run before anything is returned.
            context.CancellationToken.ThrowIfCancellationRequested();
            return samples.SelectNonNull().ToArray();
        }

        /// <summary>
        /// A null or empty input is traced as having nothing to save and returns an empty array.
        /// Otherwise the forecast filter is applied first when it is enabled and has inputs, and
        /// then every date is snapped to the report step.
        /// </summary>
        internal SampleDouble[] FilterResult(string name, IEnumerable<SampleDouble> values, bool discreteMode = false)
        {
            var results = new List<SampleDouble>();

            if (values != null && values.Count() > 0)
            {
                var vals = new List<SampleDouble>(values);

                if (run.Model.ForecastFilter is
                    {
                        Enable:
                        true,
                        Inputs.Count: > 0
                    })
                {
                    // Inputs are sorted by period; the first boundary is the forecast time plus
                    // the smallest period, and samples before it are kept unchanged.
                    var filterInputs = run.Model.ForecastFilter.Inputs.OrderBy(e =>
                        e.Period).ToList();

                    var previousInput = filterInputs.First();
                    var previousPeriod = run.ForecastTime.Add(previousInput.Period);
                    var tmp = vals.Where(e => e.Date < previousPeriod).ToList();
                    if (discreteMode)
                    {
                        // Discrete mode keeps a sample past the boundary only when it differs from
                        // the last kept value. Example: kept values end at 0.5 and later values
                        // are 0.5, 0.5, 0.8, 0.8; the first 0.8 is kept, and the final 0.8 is
                        // added as well so the series still reaches the last date. At least one
                        // sample must lie before the boundary for tmp.Last() to work.
                        var changeValues = vals.Where(e => e.Date >= previousPeriod)
                            .ToList();

                        foreach (var sample in changeValues)
                        {
                            // Keep A unique value (and process in non discrete mode) if there's not a value
                            if (tmp.Last().Value != sample.Value)
                            {
                                tmp.Add(sample);
                            }
                        }

                        if (changeValues.Count > 0)
                        {
                            var lastValue = changeValues.Last();
                            if (!tmp.Any(e => e.Date == lastValue.Date))
                            {
                                tmp.Add(lastValue);
                            }
                        }
                    }
                    else
                    {
                        // Process first range
                        foreach (var currentInput in filterInputs.Skip(1))
                        {
                            // Each pair of consecutive inputs defines a window from forecast plus
                            // the earlier period up to forecast plus the later period, averaged in
                            // blocks of the earlier input's frequency.
                            var startPeriod = run.ForecastTime.Add(previousInput.Period);
                            var endPeriod = run.ForecastTime.Add(currentInput.Period);

                            var periodValues = vals.Where(e => e.Date >= startPeriod && e.Date < endPeriod);
                            var periodmeanSamples = ComputeMeanSamples(periodValues, previousInput.Frequency);

                            tmp.AddRange(periodmeanSamples);

                            previousInput = currentInput;
                        }

                        // Process last range or process on non periodic computing
                        var lastValues = vals.Where(e => e.Date >= run.ForecastTime.Add(previousInput.Period));
                        var lastmeanSamples = ComputeMeanSamples(lastValues, previousInput.Frequency);

                        tmp.AddRange(lastmeanSamples);
                    }

                    vals = tmp;
                }

                foreach (var value in vals)
                {
                    // Some samples are before the computing
                    var roundDateToUpper = value.Date.RoundDateToUpper(run.Model.ReportStep);
                    if (value.Date.AddSeconds(1) == roundDateToUpper)
                    {
                        value.Date = roundDateToUpper;
                    }

                    var d = new SampleDouble(value.Date, value.Value);
                    results.Add(d);
                }
            }
            else
            {
                SwmmModule.SwmmTraceSource.TraceVerbose(SwmmResources.NoResultToSave, name, name);
            }

            return results.ToArray();
        }


        /// <summary>
        /// Returns nothing when there is no catchment or the subcatchment has no pollutant results.
        /// Every model pollutant must have exactly one result; a missing one is traced and thrown,
        /// which ends the parallel loop. The concentration and build-up series are each written
        /// only when the model defines that series for the catchment.
        /// </summary>
        private TimeSeriesDataSamples<double>[] GetPollutantSamples(SubcatchmentResult reportSubcatchment, SwmmHydrologicModel swmmModel, IEnumerable<Pollutant> pollutants, Catchment catchment)
        {
            if (catchment == null || !reportSubcatchment.Pollutants.Any())
                return[];
            
            List<TimeSeriesDataSamples<double>> samples = new List<TimeSeriesDataSamples<double>>();

            foreach (var pollutant in pollutants)
            {
                var result = reportSubcatchment.Pollutants.SingleOrDefault(e => e.Name == pollutant.Name);

                // Create a time.Serie for the result. If not it means that user criterias are too restrictive
                if (result == null)
                {
                    TraceSource.TraceError(SwmmResources.PollutantResultNotFound, catchment.Name, pollutant.Name);
                    throw new NotSupportedException(SwmmResources.PollutantResultNotFound.FormatInvariantCulture(catchment.Name, pollutant.Name));
                }


                var pollutantTimeSerie = swmmModel.GetPollutantSerie(catchment, pollutant);

                if (pollutantTimeSerie != null)
                {
                    IEnumerable<DataSample<double>> pollutantDataSamples = FilterResult(catchment.Name, result.Samples).Select(e =>
                        InfluxDataSampleHelper.CreateRaw(e.Date, e.Value));

                    samples.Add(new TimeSeriesDataSamples<double>(pollutantTimeSerie, pollutantDataSamples));
                }

                var pollutantBuildUptimeSerie = swmmModel.GetPollutantBuildUpSerie(catchment, pollutant);

                // All Subcatchments are not Transform Export With BuildUp
                if (pollutantBuildUptimeSerie != null)
                {
                    IEnumerable<DataSample<double>> pollutantBuildUpDataSample =
                        FilterResult(catchment.Name, result.BuildUpSamples)
                            .Select(e => InfluxDataSampleHelper.CreateRaw(e.Date, e.Value));

                    samples.Add(
                        new TimeSeriesDataSamples<double>(pollutantBuildUptimeSerie, pollutantBuildUpDataSample));
                }
            }

            return samples.ToArray();
        }

        /// <summary>
        /// Returns null when there is no snow depth data or the model has no snow depth series for
        /// this catchment; the caller drops these nulls.
        /// </summary>
        private TimeSeriesDataSamples<double> GetSnowDepthSamples(SubcatchmentResult reportSubcatchment, SwmmHydrologicModel swmmModel, Catchment catchment)
        {
            if (reportSubcatchment.SnowDepth.Count == 0)
                return null;

            var snowDepthTimeSerie = swmmModel.GetSnowDepthSerie(catchment);

            if (snowDepthTimeSerie == null)
                return null;

            var snowDepthDataSample = FilterResult(catchment.Name, reportSubcatchment.SnowDepth)
                .Select(e => InfluxDataSampleHelper.CreateRaw(e.Date, e.Value));

            return new TimeSeriesDataSamples<double>(snowDepthTimeSerie, snowDepthDataSample);
        }

        private TimeSeriesDataSamples<double> GetRunOffSamples(SubcatchmentResult reportSubcatchment, IEnumerable<HydrologyModelOutput> hydroOutputs)
        {
            // Matched by exact name, unlike the catchment lookup, which trims and ignores case;
            // null is returned when no output or flow series exists.
            var hydrologyModelOutput = hydroOutputs.SingleOrDefault(u => u.Name == reportSubcatchment.Name);

            if (hydrologyModelOutput?.FlowTimeSeries == null)
                return null;


            var dataSamples = FilterResult(hydrologyModelOutput.Name, reportSubcatchment.RunOff)
                .Select(e => InfluxDataSampleHelper.CreateRaw(e.Date, e.Value));

            return new TimeSeriesDataSamples<double>(hydrologyModelOutput.FlowTimeSeries, dataSamples);
        }

        /// <summary>
        /// Every child node of the model is used, with no save flag filter as links have; nodes are
        /// joined by name, and their filtered depth, inflow, head and pollutant series go to the
        /// node entity for processing. Progress follows the same 90 to 100 scaling as links.
        /// </summary>
        private IEnumerable<TimeSeriesDataSamples<double>> ConvertResultsToSamples(NodeResult[] results)
        {
            var samples = new List<TimeSeriesDataSamples<double>>();

            var task = this.task.CreateSubTask(SwmmResources.ReadingNodeResults);

            //load result entities with name
            var entities = context.EntityStore.Entities.Where(l => l.Parent != null && l.Parent.Id == run.Model.Id)
                .OfType<NodeSwmm>().ToArray();

            var pollutants = context.EntityStore.Entities.Where(l => l.Parent != null && l.Parent.Id == run.Model.Id)
                .OfType<Pollutant>().ToArray();

            var nameToNodeResult = results.Join(entities, result => result.Name, node => node.Name,
                    (result, node) => new { Result = result, Node = node, Name = node.Name })
                .ToArray();

            for (int index = 0; index < nameToNodeResult.Length; index++)
            {
                context.CancellationToken.ThrowIfCancellationRequested();
                var result = nameToNodeResult[index];
                var nodeResult = new NodeResult(result.Name);

                nodeResult.Depth.AddRange(FilterResult(result.Name, result.Result.Depth));
                nodeResult.Inflow.AddRange(FilterResult(result.Name, result.Result.Inflow));
                nodeResult.Head.AddRange(FilterResult(result.Name, result.Result.Head));

                foreach (var p in result.Result.Pollutants)
                {
                    var pol = new PollutantResult(p.Name);
                    pol.Samples.AddRange(FilterResult(result.Name, p.Samples));
                    nodeResult.Pollutants.Add(pol);
                }

                var computeResults = result.Node.ProcessNodeResult(context, nodeResult, pollutants);
                samples.AddRange(computeResults);

                task.ReportProgress(90 + ((double)index / results.Length) * 10);
            }

            task.ReportEnd();

            return samples;
        }

        #endregion

        /// <summary>
        /// Averages consecutive blocks of frequency samples, each dated at its first sample.
        /// Example: five samples with frequency 2 give the means of samples 1–2 and 3–4, plus
        /// sample 5 alone. Frequency must be at least 1; with 0 the loop never advances.
        /// </summary>
        private List<SampleDouble> ComputeMeanSamples(IEnumerable<SampleDouble> samples, int frequency)
        {
            List<SampleDouble> values = new List<SampleDouble>();

            for (int i = 0; i < samples.Count(); i += frequency)
            {
                IEnumerable<SampleDouble> range = samples.Skip(i).Take(frequency);

                if (range.Any())
                {
                    var date = range.First().Date;
                    var value = range.Select(e => e.Value).Average();
                    values.Add(new SampleDouble(date, value));
                }
            }

            return values;
        }
    }
