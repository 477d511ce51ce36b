namespace FendaVia.Influx.Swmm.Entities;

using System.Runtime.Serialization;

/// <summary>
///     Represents a dynamic rule for a weir.
/// </summary>
[DataContract(Name = "WeirRule", Namespace = SwmmModelNamespace.ValueV10)]
[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.WeirRule))]
public class WeirRule : RuleDynamic
{
    /// <summary>
    /// Starts with an empty reference so Link can be read and set before any weir is chosen.
    /// </summary>
    public WeirRule() => this.LinkReference = new EntityReference<SwmmWeir>();

    /// <summary>
    ///     Gets the weir linked to the rule.
    /// </summary>
    public SwmmWeir Link
    {
        get => this.LinkReference.Instance;
        set => this.LinkReference.Instance = value;
    }

    /// <inheritdoc />
    public override LinkSwmm AttachedLink => this.Link;

    /// <summary>
    ///     Gets the name of the RTC type.
    /// </summary>
    public override string RuleType => "WEIR";

    /// <summary>
    ///     Gets or sets the link entity reference.
    /// </summary>
    [DataMember(Name = "Link")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Link))]
    private EntityReference<SwmmWeir> LinkReference { get; set; }

    /// <inheritdoc />
    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);
        // Reports an error when no weir is referenced, after the shared rule checks have run.
        context.CheckEntityReferenceIsNotNull(this, this.LinkReference);
    }
}
