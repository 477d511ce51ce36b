namespace FendaVia.Influx.Swmm.Entities;

using System.Runtime.Serialization;

/// <summary>
///     Represents a dynamic rule for an orifice link.
/// </summary>
[DataContract(Name = "OrificeRule", Namespace = SwmmModelNamespace.ValueV10)]
[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.OrificeRule))]
public class OrificeRule : RuleDynamic
{
    /// <summary>
    /// Starts with an empty reference so Link can be read and set before any orifice is chosen.
    /// </summary>
    public OrificeRule() => this.LinkReference = new EntityReference<Orifice>();

    /// <summary>
    ///     Gets the orifice linked to the rule.
    /// </summary>
    public Orifice Link
    {
        get => this.LinkReference.Instance;
        set => this.LinkReference.Instance = value;
    }

    /// <inheritdoc />
    public override LinkSwmm AttachedLink => this.Link;

    /// <summary>
    ///     Gets or sets the link entity reference.
    /// </summary>
    [DataMember(Name = "Link")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Link))]
    private EntityReference<Orifice> LinkReference { get; set; }

    /// <summary>
    ///     Gets the type of the rule.
    /// </summary>
    public override string RuleType => "ORIFICE";

    /// <inheritdoc />
    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);
        // Reports an error when no orifice is referenced, after the shared rule checks have run.
        context.CheckEntityReferenceIsNotNull(this, this.LinkReference);
    }
}
