/*
 * Declares a hydraulic model element that pairs an optional mixed model input with an optional
 * conditional boundary time series, both persisted and serialized, and adds a name check to the
 * base validation.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Model.Hydraulic;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Scenario.Entities
{
    [LocalizableDisplayName(typeof(Swmm.SwmmResources), nameof(Swmm.SwmmResources.TimeSeriesBoundariesConfiguration))]
    [DataContract(Namespace = Swmm.Consts.DataContractNamespace)]
    public class TimeSeriesBoundariesConfiguration : HydraulicModelElement
    {
        [LocalizableDisplayName(typeof(Swmm.SwmmResources), nameof(Swmm.SwmmResources.ModelMixedInput))]
        [ConfigurationPersistable]
        [DataMember]
        public HydraulicModelMixedInput? ModelMixedInput { get; set; }

        [LocalizableDisplayName(typeof(Swmm.SwmmResources), nameof(Swmm.SwmmResources.ConditionTimeSeries))]
        [ConfigurationPersistable]
        [DataMember]
        public BoundaryConditionalTimeSeries? ConditionalTimeSeries { get; set; }

        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);
            // Any whitespace anywhere in the name is an error: "Main Inlet" fails, while
            // "Main_Inlet" passes.
            if (Name.Any(char.IsWhiteSpace))
            {
                context.AddError(Swmm.SwmmResources.ErrorWhiteSpaceFoundOnName);
            }
        }
    }
}
