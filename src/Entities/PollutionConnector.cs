/*
 * Scheduled connector that pulls pollution samples from its Provider and writes them into time
 * series. Execute wraps ExecuteTask with status tracking. ExecuteTask builds an acquisition window
 * from the last stored end time, or from MaxHistoryDepth on a first run, fetches samples and
 * passes them to SaveResult. SaveResult routes each sample set by name either to a catchment's
 * production series or to one of the listed TimeSeries. OnSave prepares that routing when the
 * connector is saved. It attaches a pollutant-tagged series to each catchment under the configured
 * collection, offers it a PollutionDataSource pointing back at this connector, and deletes
 * mappings no catchment still uses.
 */
namespace FendaVia.Influx.Swmm.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.Metadata;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Entities;
    using FendaVia.Influx.Execution;
    using FendaVia.Influx.Execution.TasksManagement;
    using FendaVia.Influx.Swmm.Entities.Pollution;
    using Lordetro.Em2s.Application.TimeSeries;

    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.PollutionConnector))]
    [DataContract(Namespace = Consts.DataContractNamespace)]
    public class PollutionConnector : InfluxDataConnector, IScheduledTask, IInfluxConnector
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        private const string PollutantCreator = "Pollutant_Production";

        public PollutionConnector()
        {
            this.CatchmentReference = new EntityReference<CatchmentCollection>();
            this.TimeSeriesReferenceCollection = new EntityCollection<ScalarTimeSeries>();
            this.PollutantReference = new EntityReference<Pollutant>();
            // Default look-back of six hours. It matters only while no acquisition end time has
            // been stored yet.
            this.MaxHistoryDepth = TimeSpan.FromHours(6);
        }

        /// <summary>
        /// Gets or sets the pollution provider.
        /// </summary>
        /// <value> The pollution provider. </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Provider))]
        public PollutionProvider Provider
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the maximmum look back time allow period.
        /// </summary>
        /// <value> The maximmumm look back time. </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.MaxHistoryDepth))]
        [PositiveTimeSpan(AllowZero = false)]
        public TimeSpan MaxHistoryDepth
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the catchment.
        /// </summary>
        /// <value> The catchment. </value>
        public CatchmentCollection Catchment
        {
            get
            {
                return this.CatchmentReference.Instance;
            }

            set
            {
                this.CatchmentReference.Instance = value;
            }
        }

        public IList<ScalarTimeSeries> TimeSeries
        {
            get
            {
                return this.TimeSeriesReferenceCollection.Collection;
            }
        }

        /// <summary>
        /// Gets or sets the time series reference collection.
        /// </summary>
        /// <value> The time series reference collection. </value>
        [DataMember(Name = nameof(TimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.TimeSeries))]
        private EntityCollection<ScalarTimeSeries> TimeSeriesReferenceCollection { get; set; }

        /// <summary>
        /// Gets or sets the pollutant.
        /// </summary>
        /// <value> The pollutant. </value>
        public Pollutant Pollutant
        {
            get
            {
                return this.PollutantReference.Instance;
            }

            set
            {
                this.PollutantReference.Instance = value;
            }
        }

        /// <summary>
        /// Gets or sets the catchment reference.
        /// </summary>
        /// <value> The catchment reference. </value>
        [DataMember(Name = nameof(Catchment))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Catchment))]
        protected EntityReference<CatchmentCollection> CatchmentReference { get; set; }

        /// <summary>
        /// Gets or sets the pollutant reference.
        /// </summary>
        /// <value> The pollutant reference. </value>
        [DataMember(Name = nameof(Pollutant))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Pollutant))]
        private EntityReference<Pollutant> PollutantReference { get; set; }

        /// <summary>
        /// The tag must match the one OnSave attaches series under, so this lookup finds them. For
        /// example, a pollutant with Id 12 uses the tag "PRODUCTION_12".
        /// </summary>
        public static ScalarTimeSeries GetProductionSerie(Catchment catchment, Pollutant pollutant)
        {
            string tag = $"PRODUCTION_{pollutant.Id}";
            return catchment.GetAttachedScalarTimeSeries(tag);
        }

        /// <summary>
        /// Status goes to Running, then to Ended on success or to Fault if the work throws. The
        /// exception is rethrown unchanged, and the end of progress is reported in every case.
        /// </summary>
        public void Execute(IInfluxTaskExecutionContext context)
        {
            try
            {
                this.Status = ConnectorStatus.Running;

                TaskExecutionHelper.ExecuteConnectorAndSaveExecutionAndFaultTimeSeries(this, context, (c) =>
                {
                    this.ExecuteTask(context);
                });
                this.Status = ConnectorStatus.Ended;
            }
            catch (Exception)
            {
                this.Status = ConnectorStatus.Fault;

                throw;
            }
            finally
            {
                context.Progress.ReportEnd();
            }
        }

        public void ExecuteTask(IInfluxTaskExecutionContext context)
        {
            var schedulerPeriod = this.InfluxScheduler.Period.TimeSpan;
            // The window end is the current time rounded to the scheduler period and then to whole
            // seconds. This rounded value is also what gets stored as the next run's start.
            DateTime currentTime = context.CurrentTime.Round(schedulerPeriod).RoundToSeconds();

            // A first run looks back MaxHistoryDepth: at 12:00 with the default six hours, the
            // window is 06:00 to 12:00. Later runs start at the stored end instead, so the time
            // between runs is covered whatever MaxHistoryDepth is.
            DateTime startTime = currentTime - this.MaxHistoryDepth;
            if (this.LastAcquisitionEndTime.HasValue)
            {
                startTime = this.LastAcquisitionEndTime.Value;
            }

            // Samples are saved before the end time advances. If the provider or SaveResult
            // throws, the stored end stays put and the next run asks for the same start again.
            PollutionSample[] pollutions = this.Provider.GetData(context, startTime, currentTime);
            this.SaveResult(pollutions, context);

            // The rounded end of the window is stored, so the next window starts where this one
            // stopped.
            this.SetLastAcquisitionEndTime(currentTime);
        }

        internal void SaveResult(PollutionSample[] pollutions, IInfluxTaskExecutionContext context)
        {
            // Null or empty provider output writes nothing and reports no progress.
            if (pollutions == null || (pollutions != null && pollutions.Length == 0))
            {
                return;
            }

            int progressCount = 0;
            // Sub-catchments are resolved once per call from the entity store, not once per sample
            // set.
            var allCatchments = this.Catchment.GetSubCatchments(context.EntityStore.Entities);
            // The dispatcher receives every appended sample set inside the loop and is disposed
            // once the loop ends.
            using (var dispatcher = IComputeDispatcherFactoryExtensions.Create(
                context.ComputeDispatcherFactory,
                this.Name))
                foreach (var pollution in pollutions)
                {
                    context.CancellationToken.ThrowIfCancellationRequested();

                    // Progress is the share finished before this item. With four sample sets it
                    // reports 0, 0.25, 0.5 and 0.75.
                    var currentProgress = ((double)progressCount++) / pollutions.Length;
                    context.Progress.ReportProgress(
                        currentProgress,
                        SwmmResources.ProcessingPollution.FormatCurrentUICulture(pollution.Name));

                    // Catchment names are matched ignoring case. SingleOrDefault throws if two
                    // catchments share a name under that comparison.
                    Catchment catchment = allCatchments.SingleOrDefault(e => e.Name.Equals(pollution.Name, StringComparison.InvariantCultureIgnoreCase));

                    ScalarTimeSeries timeSerie = null;
                    if (catchment != null)
                    {
                        timeSerie = GetProductionSerie(catchment, this.Pollutant);
                    }
                    else
                    {
                        // For names that match no catchment, the fallback is a listed series whose
                        // Mnemonic equals the name exactly, case included. Here too, more than one
                        // match throws.
                        timeSerie = this.TimeSeries.SingleOrDefault(e => e.Mnemonic == pollution.Name);
                    }

                    // Only series fed by a PollutionDataSource are written. A matched series with
                    // any other source, or an empty sample set, is skipped without notice.
                    if (timeSerie != null && timeSerie.Source is PollutionDataSource && pollution.Samples.Count > 0)
                    {
                        var forecastTime = pollution.ForecastTime.RoundToSeconds();
                        // Samples are stored first. The dispatcher then gets the same samples and
                        // forecast time, and only after that is the source marked Ended.
                        timeSerie.Source.SaveDataSamples(pollution.Samples, forecastTime);

                        dispatcher.AppendObservedAndForecastCompute(pollution.Samples, forecastTime, timeSerie);

                        (timeSerie.Source as PollutionDataSource).AcquisitionStatus = ConnectorStatus.Ended;
                    }
                }
        }

        protected override void OnSave(IEntitySavingContext context)
        {
            base.OnSave(context);

            // Without a pollutant there is no tag to attach series under, so only the base save
            // runs.
            if (!this.PollutantReference.Id.HasValue)
            {
                return;
            }

            var metadata = context.GetService<IModelMetadata>();

            ObjectCriteria criteria = new ObjectCriteria();
            criteria.Types.Add(typeof(Catchment));
            // The catchments handled are those whose Parent is the configured catchment
            // collection.
            criteria.Properties.Add(new ObjectPropertyCriteria(nameof(Catchment.Parent), this.CatchmentReference.Id));
            var allCatchments = context.Repository.Get(criteria).OfType<Catchment>().ToArray();

            var pollutant = context.Repository.GetEntity<Pollutant>(this.PollutantReference.Id.Value, metadata);
            if (pollutant != null)
            {
                var mappingsToDelete = new List<AttachedScalarTimeSeriesMapping>();
                string pollutantTagName = $"PRODUCTION_{pollutant.Id}";

                var findTsMappingsCrit = new ObjectCriteria();
                findTsMappingsCrit.Types.Add(typeof(AttachedScalarTimeSeriesMapping));
                findTsMappingsCrit.Properties.Add(new ObjectPropertyCriteria(nameof(AttachedScalarTimeSeriesMapping.OwnerEntityReference), this.CatchmentReference.Id));
                // Every existing mapping for this tag owned by the collection starts as a deletion
                // candidate. Each one a catchment claims below is taken off the list.
                var mappings = context.Repository.Get(findTsMappingsCrit).OfType<AttachedScalarTimeSeriesMapping>().Where((e) => e.Tag == pollutantTagName).ToList();

                mappingsToDelete.AddRange(mappings);
                foreach (var catchment in allCatchments)
                {
                    // The series name joins the pollutant and connector names. For example,
                    // pollutant "NO3" on connector "Lab" gives "NO3 (Lab)".
                    string serieName = "{0} ({1})".FormatInvariantCulture(pollutant.Name, this.Name);
                    ScalarTimeSeries attachedSerie = context.GetOrCreateAttachedSeries(catchment, pollutantTagName, serieName);

                    // Only series with no source that are not computed, or whose source is a model
                    // data source, are offered a PollutionDataSource. Series fed by anything else
                    // keep their source.
                    if (attachedSerie.HasNoSourceAndIsNotComputed()
                        || (attachedSerie.Source != null && attachedSerie.Source is Influx.TimeSeries.ModelScalarDataSource))
                    {
                        attachedSerie.AssignSourceIfNotConfigured(
                            () => new PollutionDataSource
                            {
                                DataConnector = this,
                                Pollutant = pollutant,
                                DataOffset = 0,
                                DataScale = 1,
                            });
                    }

                    // removed the TS mapping == the TS we load/keep
                    mappingsToDelete.RemoveAll((e) => e.TimeSeries.Id == attachedSerie.Id);
                }

                // delete the others mappings == mappings on pollutant asset who where removed
                foreach (var e in mappingsToDelete)
                {
                    // What remains are mappings for this tag whose series no catchment under the
                    // collection uses any more.
                    context.Repository.Delete(e);
                }
            }
        }

        /// <summary>
        /// The explicit interface members forward to the base scheduler and to Status. Callers
        /// going through IScheduledTask or IInfluxConnector see the same values as callers of the
        /// class.
        /// </summary>
        InfluxSchedulerConfiguration IScheduledTask.InfluxScheduler
        {
            get
            {
                return base.InfluxScheduler;
            }

            set
            {
                base.InfluxScheduler = value;
            }
        }

        ConnectorStatus IInfluxConnector.Status => Status;
    }
}
