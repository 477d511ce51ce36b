using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.Swmm.Project;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Class representing a node of swmm model.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), "Node")]
    public class NodeSwmm : NetworkNode, ISwmmEntity
    {
        #region [ Static Fields ]
        /// <summary>
        /// The trace source
        /// </summary>
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
        #endregion

        #region [ Constructors ]
        /// <summary>
        /// Initializes a new instance of the <see cref="NodeSwmm"/> class.
        /// </summary>
        public NodeSwmm()
        {
            // Each reference is created with the flag true so that saving can create or delete its
            // embedded series later; the typed accessors below depend on them never being null.
            SimulationDepthTimeSeriesReference = new ScalarTimeSeriesReference(true);
            SimulationInflowTimeSeriesReference = new ScalarTimeSeriesReference(true);
            SimulationHeadTimeSeriesReference = new ScalarTimeSeriesReference(true);
        }
        #endregion

        #region [ Properties ]
        /// <summary>
        /// Gets or sets the simulation inflow time series. Must be defined if the corresponding property is true.
        /// </summary>
        public ScalarTimeSeries SimulationInflowTimeSeries
        {
            // Instance is null until a series exists.
            get { return SimulationInflowTimeSeriesReference.Instance; }
            set { SimulationInflowTimeSeriesReference.Instance = value; }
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
        /// Gets or sets the simulation head time series. Must be defined if the corresponding property is true.
        /// </summary>
        public ScalarTimeSeries SimulationHeadTimeSeries
        {
            get { return SimulationHeadTimeSeriesReference.Instance; }
            set { SimulationHeadTimeSeriesReference.Instance = value; }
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
        /// Gets the initial depth of water in the node above the inverted elevation (ft or m).
        /// </summary>
        [ConfigurationPersistable]
        public double InitialDepth
        {
            // The protected setter limits assignment to this class and its derived types; outside
            // code reads it only.
            get;
            protected set;
        }

        /// <summary>
        /// Gets or sets the Invert elevation (ft or m).
        /// </summary>
        [ConfigurationPersistable]
        public double InvertElevation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Maximum water depth at node (ft, m) Depth is measured from the node's invert elevation.
        /// </summary>
        [ConfigurationPersistable]
        public double MaxDepth
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the ponded surface area occurring when the water depth is greater than the maximum depth (square feet or square meters).
        /// </summary>
        [ConfigurationPersistable]
        public double PondedArea
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets or sets the coordinates X coordinate.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), "X")]
        public double CoordinateX { get; set; }

        /// <summary>
        /// Gets or sets the coordinates Y coordinate.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), "Y")]
        public double CoordinateY { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to save Inflow Node Results. Must be defined if the corresponding resource has been asked.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), "SaveFlowResults")]
        public bool SaveInflowResults { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to save Depth Node Results. Must be defined if the corresponding resource has been asked. 
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), "SaveDepthResults")]
        public bool SaveDepthResults { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to save Head Node Results.Must be defined if the corresponding resource has been asked.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), "SaveHeadResults")]
        public bool SaveHeadResults { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to save Pollutant Node Results.Must be defined if the corresponding resource has been asked.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), "SavePollutantResults")]
        public bool SavePollutantResults { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has result.
        /// </summary>
        public bool HasResult => SaveDepthResults || SaveInflowResults || SaveHeadResults || SavePollutantResults;
        #endregion

        /// <summary>
        /// Gets the depth simulation time series.
        /// </summary>
        /// <value>
        /// The depth simulation time series.
        /// </value>
        [ConfigurationPersistable]
        [DataMember(Name = "SimulationDepthTimeSeries")]
        [LocalizableDisplayName(typeof(SwmmResources), "SimulationDepthTimeSeriesReference")]
        [StandardInfluxQuantity(StandardQuantities.NodeDepth)]
        private ScalarTimeSeriesReference SimulationDepthTimeSeriesReference { get; set; }

        /// <summary>
        /// Gets the inflow simulation time series.
        /// </summary>
        /// <value>
        /// The inflow simulation time series.
        /// </value>
        [ConfigurationPersistable]
        [DataMember(Name = "SimulationInflowTimeSeries")]
        [LocalizableDisplayName(typeof(SwmmResources), "SimulationInflowTimeSeriesReference")]
        [StandardInfluxQuantity(StandardQuantities.NodeInflow)]
        private ScalarTimeSeriesReference SimulationInflowTimeSeriesReference { get; set; }

        /// <summary>
        /// Gets the head simulation time series.
        /// </summary>
        /// <value>
        /// The head simulation time series.
        /// </value>
        [ConfigurationPersistable]
        [DataMember(Name = "SimulationHeadTimeSeries")]
        [LocalizableDisplayName(typeof(SwmmResources), "SimulationHeadTimeSeriesReference")]
        [StandardInfluxQuantity(StandardQuantities.NodeHead)]
        private ScalarTimeSeriesReference SimulationHeadTimeSeriesReference { get; set; }


        #region [ Methods ]
        /// <summary>
        /// Gets the attached scalar time series.
        /// </summary>
        /// <param name="pollutant">The pollutant.</param>
        /// <returns>ScalarTimeSeries.</returns>
        /// <exception cref="ArgumentNullException">pollutant</exception>
        public ScalarTimeSeries GetAttachedScalarTimeSeries(Pollutant pollutant)
        {
            // Checked eagerly because the pollutant's Id and Name are both part of the lookup key.
            if (pollutant == null)
            {
                throw new ArgumentNullException(nameof(pollutant));
            }

            // For example, node Id N with pollutant Id P named "TSS" gives the key "N_P_TSS".
            var uniqueId = StringHelper.FormatInvariantCulture("{0}_{1}_{2}", Id, pollutant.Id, pollutant.Name);
            return GetAttachedScalarTimeSeries(uniqueId);
        }
        /// <summary>
        /// Processes the node result.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="result">The result.</param>
        /// <param name="pollutants">The pollutants.</param>
        internal IEnumerable<TimeSeriesDataSamples<double>> ProcessNodeResult(IInfluxTaskExecutionContext context, NodeResult result, Pollutant[] pollutants)
        {
            // Store H data
            if (SaveHeadResults && SimulationHeadTimeSeries != null)
            {
                // Head results are yielded only when saving is enabled and the series exists;
                // otherwise they are skipped silently.
                var data = result.Head.Select(e => InfluxDataSampleHelper.CreateRaw(e.Date, e.Value, true)).ToArray();
                yield return new TimeSeriesDataSamples<double>(SimulationHeadTimeSeries, data);
            }
            // Store Y data
            if (SaveDepthResults && SimulationDepthTimeSeries != null)
            {
                var data = result.Depth.Select(e => InfluxDataSampleHelper.CreateRaw(e.Date, e.Value, true)).ToArray();
                yield return new TimeSeriesDataSamples<double>(SimulationDepthTimeSeries, data);
            }
            // Store Q data
            if (SaveInflowResults && SimulationInflowTimeSeries != null)
            {
                var data = result.Inflow.Select(e => InfluxDataSampleHelper.CreateRaw(e.Date, e.Value, true)).ToArray();
                yield return new TimeSeriesDataSamples<double>(SimulationInflowTimeSeries, data);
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
                        // Samples already yielded for head, depth, inflow and earlier pollutants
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
            SimulationDepthTimeSeriesReference.CreateOrDeleteEmbeddedTimeSeries(SwmmResources.SimulationDepthTimeSeriesReference, SaveDepthResults);
            SimulationInflowTimeSeriesReference.CreateOrDeleteEmbeddedTimeSeries(SwmmResources.SimulationInflowTimeSeriesReference, SaveInflowResults);
            SimulationHeadTimeSeriesReference.CreateOrDeleteEmbeddedTimeSeries(SwmmResources.SimulationHeadTimeSeriesReference, SaveHeadResults);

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
        private static Guid[] CreateOrDeleteScalarTimeSeries(IInfluxEntitySaveChangesContext context, NodeSwmm node, IEnumerable<Pollutant> pollutants)
        {
            var childrenId = new List<Guid>();
            // Only series with a non-null pollutant source are considered, so the cast and the .Id
            // access below cannot fail on these entries.
            var pollutantSeries = context.GetChildren<ScalarTimeSeries>(node.Id).Where(t => t.Source is PollutantSource && ((PollutantSource)t.Source).Pollutant != null).ToList();
            foreach (var pollutant in pollutants)
            {
                // Matched by pollutant Id, which differs from the instance comparison used in
                // ProcessNodeResult.
                var scalarTimeSerie = pollutantSeries.SingleOrDefault(e => ((PollutantSource)e.Source).Pollutant.Id == pollutant.Id);
                if (scalarTimeSerie == null)
                {
                    // A missing series is created and parented to the node; its Id is kept so that
                    // OnSaveInfluxEntity does not delete it.
                    scalarTimeSerie = new ScalarTimeSeries() { Name = pollutant.Name, Parent = node, Source = new PollutantSource() { Pollutant = pollutant } };
                    context.Repository.Add(scalarTimeSerie);
                }
                childrenId.Add(scalarTimeSerie.Id);
            }
            return childrenId.ToArray();
        }

        #endregion
    }
}
