/*
 * Subclasses ModelControlRuleGroupBase with no added members, giving the control rule group a
 * SWMM-specific type, display name and data-contract name in its namespace.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Model.Hydraulic;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    [DataContract(Name = "SwmmModelControlRuleGroup", Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.ModelControlRuleGroup))]
    public class SwmmModelControlRuleGroup : ModelControlRuleGroupBase
    {
    }
}
