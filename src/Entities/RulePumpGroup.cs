using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities;

/// <summary>
/// Represent a Rule inside a SWMM hydraulic model, that neither can be updated nor changed.
/// </summary>
[DataContract(Namespace = SwmmModelNamespace.ValueV10)]
[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.RulePumpGroup))]
public class RulePumpGroup : StaticRule
{
}
