/*
 * Adapts the valve control rule for SWMM. Both validation overrides run the base rules first and
 * then add their own checks.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Model.Hydraulic;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    [DataContract(Name = "SwmmValveControlRule", Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SwmmValveControlRule))]
    public class SwmmValveControlRule : ModelValveControlRule
    {
        /// <summary>
        /// Configuration-version validation passes LinkType.Orifice as the expected type for the
        /// regulated link.
        /// </summary>
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);
            ValidateLinkType(context, LinkType.Orifice);
        }

        /// <summary>
        /// Object validation adds the inherited checks for the link to regulate and the node id
        /// after the base rules.
        /// </summary>
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            ValidateLinkToRegulate(context);
            ValidateNodeId(context);
        }
    }
}
