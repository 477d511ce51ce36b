/*
 * Describes one spatial output of the hydraulic model: which quantity to write and which grid
 * stores it. The grid is held in a private entity reference, serialised as SpatialTimeSeries and
 * reached through the public property. Depth is the default output type.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    [DataContract(Namespace = Consts.InfluxSwmmEntityAddress)]
    [LocalizableDisplayName(typeof(SwmmResources), Names.SwmmSpatialHydraulicOuput)]
    public class SwmmSpatialHydraulicOuput
    {
        /// <summary>
        /// Initialisation du module
        /// </summary>
        public SwmmSpatialHydraulicOuput()
        {
            // Depth is the output type chosen for new instances.
            OutputType = SwmmOutputType.Depth;
            // An empty reference lets the SpatialTimeSeries accessors work before a grid is
            // assigned.
            SpatialTimeSeriesReference = new EntityReference<SpatialTimeSeries>();
        }

        /// <summary>
        /// Type de sortie
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), Names.SwmmOutputType)]
        public SwmmOutputType OutputType { get; set; }

        /// <summary>
        /// Grille pour stockage des résultats
        /// </summary>
        public SpatialTimeSeries SpatialTimeSeries
        {
            // The getter and setter pass straight through to the reference's Instance.
            get => SpatialTimeSeriesReference.Instance;
            set => SpatialTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// The private member is serialised as SpatialTimeSeries, which matches the public
        /// property's name.
        /// </summary>
        [DataMember(Name = nameof(SpatialTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), Names.Grid)]
        private EntityReference<SpatialTimeSeries> SpatialTimeSeriesReference { get; set; }
    }
}
