namespace FendaVia.Influx.Swmm.Entities;

using System.Runtime.Serialization;

/// <summary>
///     Represents an input colled a rule state, changing the rule description inside a SWMM hydraulic model.
/// </summary>
[DataContract(Namespace = SwmmModelNamespace.ValueV10)]
[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.DynamicRuleInputTimeSeries))]
public class DynamicRuleInputTimeSeries : SwmmRuleInput, IContextualValidatableObject
{
    /// <inheritdoc />
    public override void Validate(IObjectValidationContext context)
    {
        // Adds no checks of its own; all validation comes from the base rule input.
        base.Validate(context);
    }
}
