/*
 * Adds nothing to StaticRule; only its data contract type and display name differ.
 */
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities;

[DataContract(Namespace = SwmmModelNamespace.ValueV10)]
[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.RuleLocal))]
public class RuleLocal : StaticRule
{
}
