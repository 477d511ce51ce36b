/*
 * A hydraulic model element that carries a list of pollutant boundary conditions, serialized and
 * persisted with the configuration.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Model.Hydraulic;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.PollutantsBoundaryConfiguration))]
    public class PollutantsBoundaryConfiguration : HydraulicModelElement
    {
        /// <summary>
        /// The list has no initializer, so it stays null until it is assigned or deserialized, and
        /// iterating over it needs a null check.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.PollutantBoundaryConditions))]
        public List<PollutantBoundaryCondition> PollutantBoundaryConditions { get; set; }
    }
}
