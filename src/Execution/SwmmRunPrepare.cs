/*
 * Builds the SWMM input for one run from a template input file and the execution entity store,
 * then writes it back to disk. The constructors keep only the entities whose parent is the run's
 * model and load the template when the model file exists. PrepareRun edits the loaded project in a
 * fixed order: report lines, FILES entries, options, patterns and curves, then steps for
 * hydrologic or hydraulic models only. It ends by writing the quality file when needed and then
 * the input file. Most steps check the cancellation token first, so a cancelled run stops between
 * edits.
 */
namespace FendaVia.Influx.Swmm.Execution
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Entities;
    using Influx.Execution;
    using Influx.Model.Hydraulic.Entities;
    using Influx.Swmm.Project;
    using Influx.Swmm.Project.Model;
    using Subcatchment = Influx.Swmm.Entities.Subcatchment;
    using FendaVia.Em2s;

    /// <summary>
    /// Classe Swmm pour la préparation du modèle
    /// </summary>
    public class SwmmRunPrepare
    {
        /// <summary>
        /// The model entities
        /// </summary>
        private readonly IEnumerable<EntityBase> Entities;

        /// <summary>
        /// The swmm model
        /// </summary>
        private readonly ISwmmModel model;

        /// <summary>
        /// The cancellation token
        /// </summary>
        private CancellationToken token;

        /// <summary>
        /// Initializes a new instance of the <see cref="SwmmRunPrepare" /> class.
        /// </summary>
        /// <param name="model">Le modèle SWMM</param>
        /// <param name="context">Contexte d'exécution</param>
        internal SwmmRunPrepare(ISwmmModel model, IInfluxTaskExecutionContext context)
        {
            // Empty project with an empty time series list, kept as the project when no model file
            // exists on disk.
            this.Project = new SwmmProject();
            this.Project.TimeSeries = new List<TimeSerie>();
            this.model = model;
            // Keeps only entities whose parent is this model; entities without a parent are left
            // out. The query is deferred, so each enumeration runs the filter over the store
            // again.
            this.Entities = context.EntityStore.Entities.Where(e => e.Parent != null && e.Parent.Id == model.Id);
            this.token = context.CancellationToken;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SwmmRunPrepare" /> class.
        /// </summary>
        /// <param name="model">Le modèle SWMM</param>
        /// <param name="context">Contexte d'exécution</param>
        /// <param name="modelFile">File path of model project (inp)</param>
        /// <param name="qualityFile">File path of quality project (qual)</param>
        internal SwmmRunPrepare(ISwmmModel model, IInfluxTaskExecutionContext context, string modelFile, string qualityFile)
            : this(model, context)
        {
            // When the file is missing, Project stays the empty one from the other constructor and
            // no input or quality path is set on it.
            if (System.IO.File.Exists(modelFile))
            {
                // Replaces the empty project built by the chained constructor with the parsed
                // template.
                this.Project = ProjectReader.Read(modelFile);
                this.Project.InputFile = modelFile;
                this.Project.QualityFile = qualityFile;
            }
        }

        /// <summary>
        /// Gets the project.
        /// </summary>
        /// <value>The project.</value>
        public SwmmProject Project { get; private set; }

        /// <summary>
        /// Sauvegarde les résultats pour le modèle donné
        /// </summary>
        /// <param name="store">Execution entities</param>
        /// <param name="start">The start execution</param>
        /// <param name="end">The end execution</param>
        /// <param name="forecastTime">The forecast execution</param>
        /// <param name="hotStart">Le chemin d'accès vers le hotstart si non null</param>
        public void PrepareRun(IExecutionEntityStore store, DateTime start, DateTime end, DateTime forecastTime, string hotStart)
        {
            // Hot start counts as used whenever a path is given; only SetProjectFiles also checks
            // that the file exists.
            var isUsingHotStart = !string.IsNullOrWhiteSpace(hotStart);

            // Runs after the template is read because it uses the template's tags and replaces its
            // report lines.
            SetReportedElements();
            SetProjectFiles(hotStart);
            SetOptions(start, end); // Definition de la date et des steps
            this.SetPatterns();
            this.SetCurves();

            if (this.model is SwmmHydrologicModel)
            {
                var hydroModel = this.model as SwmmHydrologicModel;

                HydrologicProjectHelper.SetTemperature(this.Project, hydroModel, start, end);

                HydrologicProjectHelper.SetRainGauges(this.Project, store, hydroModel, start, end, token);

                // The last flag is true only for a cold start, when no hot start path was given.
                HydrologicProjectHelper.SetQuality(this.Project, store, hydroModel, start, end, !isUsingHotStart, token);
            }
            else if (this.model is SwmmHydraulicModel)
            {
                var hydraulicModel = this.model as SwmmHydraulicModel;
                SetDWFs(hydraulicModel);
                HydraulicProjectHelper.SetControlRules(this.Project, this.Entities, hydraulicModel, start, end, forecastTime, token);
                HydraulicProjectHelper.ProcessInflows(this.Project, store.Entities, hydraulicModel, start, end, token);
                HydraulicProjectHelper.ProcessInflowLevel(this.Project, hydraulicModel, start, end, token);
                HydraulicProjectHelper.ProcessQuality(this.Project, hydraulicModel, start, end, token);
                if (isUsingHotStart)
                {
                    // Only storage units that have a head forcing series get their hot start
                    // values updated.
                    var forceStorages = this.Entities.OfType<StorageUnit>().Where(e => e.HeadForceTimeSeries != null).ToArray();
                    HydraulicProjectHelper.UpdateHotStartValue(this.Project, forceStorages, hotStart, start, token);
                }
            }

            // The quality file is written only when the project has water temperature or aerators;
            // otherwise only the input file is saved.
            if (this.Project.WaterTemperature != null || this.Project.Aerators != null)
                QualityWriter.SaveToFile(this.Project);

            ProjectWriter.SaveToFile(this.Project);
        }

        /// <summary>
        /// Sets the project files.
        /// </summary>
        /// <param name="hotStart">The hot start path.</param>
        internal void SetProjectFiles(string hotStart)
        {
            // Clearing drops every FILES entry from the template, so the run only has the entries
            // added below.
            this.token.ThrowIfCancellationRequested();
            Project.Files.Clear();
            // Every run saves its final state to a hot start file under a fixed name, resolved in
            // the process working directory.
            var hotStartSave = new File { Usage = File.UsageType.SAVE, Type = File.FileType.HOTSTART, Filename = SwmmRun.HotstartOutput };
            this.Project.Files.Add(hotStartSave);

            // A hot start is used only when the path is set and the file exists; otherwise only
            // the SAVE entry stays.
            if (!string.IsNullOrWhiteSpace(hotStart) && System.IO.File.Exists(hotStart))
            {
                var hotStartFile = new System.IO.FileInfo(hotStart);
                // Only the file name is kept, not the full path. SwmmRun.Execute copies the hot
                // start into the run folder, which is the process working directory.
                var hotStartUse = new File { Usage = File.UsageType.USE, Type = File.FileType.HOTSTART, Filename = hotStartFile.Name };
                this.Project.Files.Add(hotStartUse);
                SwmmModule.SwmmTraceSource.TraceVerbose(SwmmResources.SwmmPrepareHotstartFileCopy, this.model.Name, hotStart);
            }
        }

        /// <summary>
        /// Sets the reported elements.
        /// </summary>
        internal void SetReportedElements()
        {
            this.token.ThrowIfCancellationRequested();

            // Suppression des données de reporting spécifés dans le template
            this.Project.Report.ReportDatas.RemoveAll(u => u.StartsWith("SUBCATCHMENTS", StringComparison.InvariantCultureIgnoreCase));
            // Template lines starting with SUBCATCHMENTS, LINKS or NODES are removed, ignoring
            // case, so the lines added below replace them.
            this.Project.Report.ReportDatas.RemoveAll(u => u.StartsWith("LINKS", StringComparison.InvariantCultureIgnoreCase));
            this.Project.Report.ReportDatas.RemoveAll(u => u.StartsWith("NODES", StringComparison.InvariantCultureIgnoreCase));

            // Sous bassins versants
            var subCatchments = this.Entities.OfType<Subcatchment>().ToList();

            // Noeuds swmm
            var nodeInReport =
                this.Entities.OfType<NodeSwmm>()
                    .Where(
                        node =>
                            node.SaveInflowResults || node.SaveDepthResults || node.SaveHeadResults
                            || node.SavePollutantResults).ToList();

            // Noeuds swmm pour connexion 2D
            var nodeConnect2D = this.Project.Tags.Where(e => (e.Type == SwmmElementType.NODE && (e.Is2D || e.IsConnect2D))).ToArray();

            // Liens swmm
            var linksInReport =
                this.Entities.OfType<LinkSwmm>()
                    .Where(
                        link =>
                            link.SaveFlowResults || link.SaveDepthResults || link.SaveCapacityResults
                            || link.SavePollutantResults).ToList();

            // Reporting sous bassins
            if (subCatchments.Count > 0)
            {
                // A single subcatchment entity is enough to report all subcatchments.
                var subCatchmentsReport = "SUBCATCHMENTS  ALL";
                this.Project.Report.ReportDatas.Add(subCatchmentsReport);
            }

            // Reporting Noeуds
            if (nodeInReport.Count > 0 || nodeConnect2D.Length > 0)
            {
                // Names of nodes with a save flag and of 2D or 2D-connect node tags are merged.
                // Distinct then removes names found in both lists.
                var allNode = new List<string>();
                allNode.AddRange(nodeInReport.Select(e => e.Name));
                allNode.AddRange(nodeConnect2D.Select(e => e.Name));
                // Names are grouped four per line by index. For six names A to F, indexes 0 to 3
                // give group 0 and indexes 4 and 5 give group 1.
                var groupedList = from node in allNode.Distinct().ToList().Select((node, index) => new { Index = index, Node = node })
                                  group node by node.Index / 4;

                // Following that example, this gives "NODES A B C D" and "NODES E F".
                var nodesElementStrings = from @group in groupedList select StringHelper.FormatCurrentCulture("NODES {0}", string.Join(" ", @group.Select(e => e.Node)));
                this.Project.Report.ReportDatas.AddRange(nodesElementStrings);
            }

            // Reporting Link
            if (linksInReport.Count > 0)
            {
                // Links are grouped four per line the same way but are not deduplicated.
                var groupedList = from node in linksInReport.Select((node, index) => new { Index = index, Node = node })
                                  group node by node.Index / 4;

                var linksElementStrings = from @group in groupedList select StringHelper.FormatCurrentCulture("LINKS {0}", string.Join(" ", @group.Select(e => e.Node.Name)));
                this.Project.Report.ReportDatas.AddRange(linksElementStrings);
            }
        }

        /// <summary>
        /// Sets the options.
        /// </summary>  
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        internal virtual void SetOptions(DateTime startTime, DateTime endTime)
        {
            token.ThrowIfCancellationRequested();
            // Both ignore flags are removed so that only the one matching the model type is added
            // again below.
            Project.Options.RemoveProperty("IGNORE_RAINFALL");
            Project.Options.RemoveProperty("IGNORE_ROUTING");
            Project.Options.SetDryDays(0);
            // Simulation dates come from the run window, not from the template.
            Project.Options.SetSimulationDates(startTime, endTime);
            Project.Options.SetReportStep(this.model.ReportStep);

            // Dry and wet steps default to the report step. Hydrologic models use their dry step
            // instead, and hydraulic models keep the report step.
            TimeSpan timeStepCalcSystem = model.ReportStep;

            if (model is SwmmHydrologicModel)
            {
                var hydroModel = this.model as SwmmHydrologicModel;

                // A hydrologic model only computes runoff, with routing turned off.
                this.Project.Options.AddProperty("IGNORE_ROUTING", "YES");

                // Les autres TimeStep sont à remplir par le modèle
                timeStepCalcSystem = hydroModel.DryStep;
            }
            else if (this.model is SwmmHydraulicModel)
            {
                // A hydraulic model ignores rainfall and uses its own routing step.
                Project.Options.AddProperty("IGNORE_RAINFALL", "YES");
                var hydraulicModel = this.model as SwmmHydraulicModel;
                Project.Options.SetRoutingStep(hydraulicModel.RoutingStep);
            }

            // Les autres TimeStep sont à remplir par le modèle
            this.Project.Options.SetDryStep(timeStepCalcSystem);
            // The wet step is set to the same value as the dry step.
            this.Project.Options.SetWetStep(timeStepCalcSystem);
        }

        /// <summary>
        /// Set pattern to project
        /// </summary>
        internal void SetPatterns()
        {
            var patterns = this.Entities.OfType<Influx.Swmm.Entities.Pattern>();
            foreach (var pattern in patterns)
            {
                this.token.ThrowIfCancellationRequested();
                // The template pattern with the same name is reused. SingleOrDefault throws when
                // the template has two patterns with that name.
                var swmmPattern = this.Project.Patterns.SingleOrDefault(u => u.NameId == pattern.Name);
                if (swmmPattern == null)
                {
                    // A pattern missing from the template is created, with its type converted from
                    // the entity's pattern type.
                    swmmPattern = new Influx.Swmm.Project.Model.Pattern { Name = pattern.Name, NameId = pattern.Name, Type = PatternTypeHelper.ConvertToSwmm(pattern.PatternType) };
                    this.Project.Patterns.Add(swmmPattern);
                }

                // The entity's values replace any values read from the template.
                swmmPattern.PatternData.Clear();
                swmmPattern.PatternData.AddRange(pattern.Values.ToList());
            }
        }

        /// <summary>
        /// Set curve to project
        /// </summary>
        internal void SetCurves()
        {
            var curves = this.Entities.OfType<Influx.Swmm.Entities.Curve>();
            foreach (var curve in curves)
            {
                this.token.ThrowIfCancellationRequested();
                // Curves are matched by name like patterns, and SingleOrDefault throws on
                // duplicate names in the template.
                var swmmCurve = this.Project.Curves.SingleOrDefault(u => u.NameId == curve.Name);
                if (swmmCurve == null)
                {
                    swmmCurve = new Influx.Swmm.Project.Model.Curve { Name = curve.Name, NameId = curve.Name, Type = CurveTypeHelper.ConvertToSwmm(curve.CType) };
                    this.Project.Curves.Add(swmmCurve);
                }

                // Curve points are kept in PatternData and replace the template's values.
                swmmCurve.PatternData.Clear();
                swmmCurve.PatternData.AddRange(curve.Values.ToList());
            }
        }

        /// <summary>
        /// Set DWF data for projects
        /// </summary>
        /// <param name="hydraulicModel">The hydraulic model.</param>
        internal void SetDWFs(SwmmHydraulicModel hydraulicModel)
        {
            foreach (var dwf in hydraulicModel.SwmmDryWeatherFlows)
            {
                this.token.ThrowIfCancellationRequested();
                // A plain dry weather flow is written with the FLOW parameter; a pollutant flow
                // uses the pollutant's name instead.
                var pollutant = "FLOW";
                if (dwf is SwmmPollutantDryWeatherFlow)
                {
                    pollutant = ((dwf as SwmmPollutantDryWeatherFlow).Pollutant).Name;
                }

                var dwfProject = new DWF { NodeName = dwf.Node.Name, AverageValue = dwf.Value, PType = pollutant };
                // Each pattern is referenced by name, in the order the flow lists them.
                dwfProject.PatternNames = dwf.Patterns.Select(e => e.Name).ToArray();
                // The DWF list is never cleared, so template entries stay and these are added
                // after them.
                this.Project.DWFs.Add(dwfProject);
            }
        }
    }
}
