using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.Swmm.Project;
using Coordinates = FendaVia.Influx.Swmm.Project.Model.Coordinates;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Class representing a link of swmm model.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), "Link")]
    public class LinkSwmm : NetworkLink, ISwmmEntity
    {
        #region [ Static Fields ]
        /// <summary>
        /// The trace source
        /// </summary>
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
        #endregion

        #region [ Constructors ]
        /// <summary>
        /// Initializes a new instance of the <see cref="LinkSwmm"/> class.
        /// </summary>
        public LinkSwmm()
        {
            // Each reference is created with the flag true so that saving can create or delete its
            // embedded series later; the typed accessors below depend on them never being null.
            SimulationFlowTimeSeriesReference = new ScalarTimeSeriesReference(true);
            SimulationDepthTimeSeriesReference = new ScalarTimeSeriesReference(true);
            SimulationCapacityTimeSeriesReference = new ScalarTimeSeriesReference(true);
            Vertices = new List<Coordinates>();
        }
        #endregion

        #region [ Properties ]
        /// <summary>
        /// Gets or sets the simulation flow time series. Must be defined if the corresponding property is true.
        /// </summary>
        public ScalarTimeSeries SimulationFlowTimeSeries
        {
            get { return SimulationFlowTimeSeriesReference.Instance; }
            set { SimulationFlowTimeSeriesReference.Instance = value; }
        }

        /// <summary>
        /// Gets or sets the simulation depth time series. Must be defined if the corresponding property is true.
        /// </summary>
        public ScalarTimeSeries SimulationDepthTimeSeries
        {
            get { return SimulationDepthTimeSeriesReference.Instance; }
            set { SimulationDepthTimeSeriesReference.Instance = value; }
        }

        /// <summary>
        /// Gets or sets the simulation capacity time series (filled fraction of the link, 0 to 1). Must be defined
        /// if the corresponding property is true.
        /// </summary>
        public ScalarTimeSeries SimulationCapacityTimeSeries
        {
            get { return SimulationCapacityTimeSeriesReference.Instance; }
            set { SimulationCapacityTimeSeriesReference.Instance = value; }
        }

        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        [ConfigurationPersistable]
        public string UniqueIdentifier
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the intermediate points of the link drawing, copied from the [VERTICES] records of the model file.
        /// </summary>
        public List<Coordinates> Vertices
        {
            // Neither persisted nor serialized; the import fills the list in place with Clear and Add.
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to save Flow Link Results. Must be defined if the corresponding resource has been asked.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), "SaveFlowResults")]
        public bool SaveFlowResults { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to save Depth Link Results. Must be defined if the corresponding resource has been asked.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), "SaveDepthResults")]
        public bool SaveDepthResults { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to save Capacity Link Results. Must be defined if the corresponding resource has been asked.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), "SaveCapacityResults")]
        public bool SaveCapacityResults { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to save Pollutant Link Results. Must be defined if the corresponding resource has been asked.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), "SavePollutantResults")]
        public bool SavePollutantResults { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has result.
        /// </summary>
        public bool HasResult => SaveFlowResults || SaveDepthResults || SaveCapacityResults || SavePollutantResults;
        #endregion

        /// <summary>
        /// Gets the flow simulation time series.
        /// </summary>
        /// <value>
        /// The flow simulation time series.
        /// </value>
        [ConfigurationPersistable]
        [DataMember(Name = "SimulationFlowTimeSeries")]
        [LocalizableDisplayName(typeof(SwmmResources), "SimulationFlowTimeSeriesReference")]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        private ScalarTimeSeriesReference SimulationFlowTimeSeriesReference { get; set; }

        /// <summary>
        /// Gets the depth simulation time series.
        /// </summary>
        /// <value>
        /// The depth simulation time series.
        /// </value>
        [ConfigurationPersistable]
        [DataMember(Name = "SimulationDepthTimeSeries")]
        [LocalizableDisplayName(typeof(SwmmResources), "SimulationDepthTimeSeriesReference")]
        [StandardInfluxQuantity(StandardQuantities.Height)]
        private ScalarTimeSeriesReference SimulationDepthTimeSeriesReference { get; set; }

        /// <summary>
        /// Gets the capacity simulation time series.
        /// </summary>
        /// <value>
        /// The capacity simulation time series.
        /// </value>
        [ConfigurationPersistable]
        [DataMember(Name = "SimulationCapacityTimeSeries")]
        [LocalizableDisplayName(typeof(SwmmResources), "SimulationCapacityTimeSeriesReference")]
        private ScalarTimeSeriesReference SimulationCapacityTimeSeriesReference { get; set; }


        #region [ Methods ]
        /// <summary>
        /// Processes the link result.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="result">The result.</param>
        /// <param name="pollutants">The pollutants.</param>
        internal IEnumerable<TimeSeriesDataSamples<double>> ProcessLinkResult(IInfluxTaskExecutionContext context, LinkResult result, Pollutant[] pollutants)
        {
            // Store Q data
            if (SaveFlowResults && SimulationFlowTimeSeries != null)
            {
                // Each kind of result is yielded only when saving is enabled and the series exists;
                // otherwise it is skipped silently.
                var data = result.Flow.Select(e => InfluxDataSampleHelper.CreateRaw(e.Date, e.Value, true)).ToArray();
                yield return new TimeSeriesDataSamples<double>(SimulationFlowTimeSeries, data);
            }
            // Store Y data
            if (SaveDepthResults && SimulationDepthTimeSeries != null)
            {
                var data = result.Depth.Select(e => InfluxDataSampleHelper.CreateRaw(e.Date, e.Value, true)).ToArray();
                yield return new TimeSeriesDataSamples<double>(SimulationDepthTimeSeries, data);
            }
            // Store capacity data
            if (SaveCapacityResults && SimulationCapacityTimeSeries != null)
            {
                var data = result.Capacity.Select(e => InfluxDataSampleHelper.CreateRaw(e.Date, e.Value, true)).ToArray();
                yield return new TimeSeriesDataSamples<double>(SimulationCapacityTimeSeries, data);
            }
            // Store Pollutant data
            if (SavePollutantResults)
            {
                // This is an iterator, so the entity store is queried only when enumeration
                // reaches this point, and one lookup serves all pollutants.
                var pollutantSeries = context.EntityStore.FindDescendant<ScalarTimeSeries>(this);
                foreach (var pollutant in pollutants)
                {
                    // SingleOrDefault throws if two child series point to the same pollutant, so
                    // each pollutant must have at most one series.
                    var scalarTimeSerie = pollutantSeries.SingleOrDefault(e => (e.Source is PollutantSource) && ((PollutantSource)e.Source).Pollutant == pollutant);
                    // The pollutant result is matched by name, while the series is matched by
                    // pollutant instance.
                    var pollutantResult = result.Pollutants.FirstOrDefault(e => e.Name == pollutant.Name);
                    if (pollutantResult != null && scalarTimeSerie != null)
                    {
                        var data = pollutantResult.Samples.Select(e => InfluxDataSampleHelper.CreateRaw(e.Date, e.Value, true)).ToArray();
                        yield return new TimeSeriesDataSamples<double>(scalarTimeSerie, data);
                    }
                    else
                    {
                        // A pollutant with no result or no series stops the whole enumeration.
                        // Samples already yielded for flow, depth, capacity and earlier pollutants
                        // stay with the caller.
                        TraceSource.TraceError(SwmmResources.PollutantResultNotFound, Name, pollutant.Name);
                        throw new NotSupportedException(StringHelper.FormatInvariantCulture(SwmmResources.PollutantResultNotFound, Name, pollutant.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Called when saving Influx entity.
        /// </summary>
        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            // The base save runs first; each embedded series is then created or deleted to match
            // its Save flag.
            base.OnSaveInfluxEntity(context);
            SimulationFlowTimeSeriesReference.CreateOrDeleteEmbeddedTimeSeries(SwmmResources.SimulationFlowTimeSeriesReference, SaveFlowResults);
            SimulationDepthTimeSeriesReference.CreateOrDeleteEmbeddedTimeSeries(SwmmResources.SimulationDepthTimeSeriesReference, SaveDepthResults);
            SimulationCapacityTimeSeriesReference.CreateOrDeleteEmbeddedTimeSeries(SwmmResources.SimulationCapacityTimeSeriesReference, SaveCapacityResults);

            // This starts as every child series; anything still in the list after the pollutant
            // pass is deleted.
            var children = context.GetChildren<ScalarTimeSeries>(Id).ToList();
            var parentId = ((IEntityBase)this).ParentId;
            // Without a parent there is no pollutant list, so every child series is deleted even
            // when pollutant saving is on.
            if (SavePollutantResults && parentId.HasValue)
            {
                var pollutants = context.GetChildren<Pollutant>(parentId.Value);
                var childrenId = CreateOrDeleteScalarTimeSeries(context, this, pollutants);
                foreach (var id in childrenId)
                {
                    // The kept pollutant series are removed from the delete list by Id.
                    children.RemoveAll(e => e.Id == id);
                }
            }

            foreach (var child in children)
            {
                // Deletes stale pollutant series and any other ScalarTimeSeries child not kept
                // above.
                context.Repository.Delete(child);
            }
        }

        /// <summary>
        /// Creates or delete ScalarTimeSeries.
        /// </summary>
        private static Guid[] CreateOrDeleteScalarTimeSeries(IInfluxEntitySaveChangesContext context, LinkSwmm link, IEnumerable<Pollutant> pollutants)
        {
            var childrenId = new List<Guid>();
            // Only series with a non-null pollutant source are considered, so the cast and the .Id
            // access below cannot fail on these entries.
            var pollutantSeries = context.GetChildren<ScalarTimeSeries>(link.Id).Where(t => t.Source is PollutantSource && ((PollutantSource)t.Source).Pollutant != null).ToList();
            foreach (var pollutant in pollutants)
            {
                var scalarTimeSerie = pollutantSeries.SingleOrDefault(e => ((PollutantSource)e.Source).Pollutant.Id == pollutant.Id);
                if (scalarTimeSerie == null)
                {
                    // A missing series is created and parented to the link; its Id is kept so that
                    // OnSaveInfluxEntity does not delete it.
                    scalarTimeSerie = new ScalarTimeSeries() { Name = pollutant.Name, Parent = link, Source = new PollutantSource() { Pollutant = pollutant } };
                    context.Repository.Add(scalarTimeSerie);
                }
                childrenId.Add(scalarTimeSerie.Id);
            }
            return childrenId.ToArray();
        }

        #endregion
    }
}
