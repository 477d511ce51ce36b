namespace FendaVia.Influx.Swmm.Entities;

using System.Runtime.Serialization;

/// <summary>
///     Represents a dynamic rule for a pump.
/// </summary>
[DataContract(Name = "PumpRule", Namespace = SwmmModelNamespace.ValueV10)]
[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.PumpRule))]
public class PumpRule : RuleDynamic
{
    /// <summary>
    /// Starts with an empty reference so Link can be read and set before any pump is chosen.
    /// </summary>
    public PumpRule() => this.LinkReference = new EntityReference<Pump>();

    /// <summary>
    ///     Gets the pump linked to the rule.
    /// </summary>
    public Pump Link
    {
        get => this.LinkReference.Instance;
        set => this.LinkReference.Instance = value;
    }

    /// <inheritdoc />
    public override LinkSwmm AttachedLink => this.Link;

    /// <summary>
    ///     Gets the name of the RTC type.
    /// </summary>
    public override string RuleType => "PUMP";

    /// <summary>
    ///     Gets or sets the link entity reference.
    /// </summary>
    [DataMember(Name = "Link")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Link))]
    private EntityReference<Pump> LinkReference { get; set; }

    /// <inheritdoc />
    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);
        // Reports an error when no pump is referenced, after the shared rule checks have run.
        context.CheckEntityReferenceIsNotNull(this, this.LinkReference);
    }
}
