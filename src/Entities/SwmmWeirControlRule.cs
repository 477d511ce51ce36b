/*
 * Builds the SWMM weir control rule directly on ModelControlRuleBase rather than on a pump or
 * valve rule. It declares which forcing rules it supports and adds weir checks to both validation
 * passes.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Model.Hydraulic;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    [DataContract(Name = "SwmmWeirControlRule", Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SwmmWeirControlRule))]
    public class SwmmWeirControlRule : ModelControlRuleBase
    {
        /// <summary>
        /// Returns a new array on each call, listing the flow, water level, absolute position and
        /// opening percentage forcing rules as the supported types.
        /// </summary>
        protected override Type[] GetSupportedForcingRulesTypes()
        {
            return new Type[]
            {
                typeof(FlowRegulationForcingRule),
                typeof(WaterLevelRegulationForcingRule),
                typeof(AbsolutePositionForcingRule),
                typeof(OpeningPercentageForcingRule)
            };
        }

        /// <summary>
        /// Configuration-version validation runs the base rules, then checks the link type with
        /// weirs as the expected type.
        /// </summary>
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);

            ValidateLinkType(context, LinkType.Weirs);
        }

        /// <summary>
        /// Object validation runs the base rules, then the inherited checks for the link to
        /// regulate and the node id, as the pump and valve rules do.
        /// </summary>
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            ValidateLinkToRegulate(context);
            ValidateNodeId(context);
        }
    }
}
