/*
 * Gives ModelBranch a SWMM-specific type with its own display name and data-contract namespace,
 * adding no members.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Model.Hydraulic;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SwmmBranch))]
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    public class SwmmBranch : ModelBranch
    {

    }
}
