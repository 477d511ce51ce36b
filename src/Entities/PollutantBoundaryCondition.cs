using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Model.Hydraulic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Pollutant inflow at a node, driven by a time series that is multiplied by ScalingFactor.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.PollutantBoundaryCondition))]
    public class PollutantBoundaryCondition
    {
        #region -- Properties --

        /// <summary>
        /// The ID of the node where flow entries occur
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.NodeId))]
        public string NodeId { get; set; }

        /// <summary>
        /// The name of the pollutant
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.PollutantName))]
        public string PollutantName { get; set; }

        /// <summary>
        /// The type of pollutant timeseries inflow
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.PollutantInflowType))]
        public PollutantInflowType Type { get; set; }

        /// <summary>
        /// The link to the subcatchment the dry flow injection belongs to
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.ModelMixedInput))]
        [Required]
        public HydraulicModelMixedInput ModelMixedInput { get; set; }

        /// <summary>
        /// The ref to the time series corresponding to the flow entry
        /// </summary> 
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.ConditionTimeSeries))]
        public BoundaryConditionalTimeSeries ConditionalTimeSeries { get; set; }

        /// <summary>
        /// An optional multiplier parameter, 1.0 by default.
        /// The flow value sent into the timeseries is multiplied by this value.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.ScalingFactor))]
        public float ScalingFactor { get; set; } = 1f;

        #endregion
    }
}
