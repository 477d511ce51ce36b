/*
 * Adds no members to FlowBoundaryConfiguration, so it only gives the flow boundary a SWMM-specific
 * type, display name and data-contract namespace.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Model.Hydraulic;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SwmmFlowBoundaryConfiguration))]
    public class SwmmFlowBoundaryConfiguration : FlowBoundaryConfiguration
    {
    }
}
