/*
 * Adapts the pump control rule for SWMM by adding checks after the base validation in each of its
 * two validation contexts.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Model.Hydraulic;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    [DataContract(Name = "SwmmPumpControlRule", Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SwmmPumpControlRule))]
    public class SwmmPumpControlRule : ModelPumpControlRule
    {
        /// <summary>
        /// Configuration-version validation runs the base rules, then checks the link type with
        /// pumps as the expected type.
        /// </summary>
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);

            ValidateLinkType(context, LinkType.Pumps);
        }

        /// <summary>
        /// Object validation runs the base rules, then the inherited checks for the link to
        /// regulate and the node id.
        /// </summary>
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            ValidateLinkToRegulate(context);
            ValidateNodeId(context);
        }
    }
}
