namespace FendaVia.Influx.Swmm.Entities;

using System.Runtime.Serialization;

/// <summary>
///     Represents a dynamic rule for an outlet.
/// </summary>
[DataContract(Name = "OutletRule", Namespace = SwmmModelNamespace.ValueV10)]
[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.OutletRule))]
public class OutletRule : RuleDynamic
{
    /// <summary>
    /// Starts with an empty reference so Link can be read and set before any outlet is chosen.
    /// </summary>
    public OutletRule() => this.LinkReference = new EntityReference<Outlet>();

    /// <summary>
    ///     Gets the outlet linked to the rule.
    /// </summary>
    public Outlet Link
    {
        get => this.LinkReference.Instance;
        set => this.LinkReference.Instance = value;
    }

    /// <summary>
    /// Keyword naming the structure type this rule drives.
    /// </summary>
    public override string RuleType => "OUTLET";

    /// <inheritdoc />
    public override LinkSwmm AttachedLink => this.Link;

    /// <summary>
    ///     Gets or sets the link entity reference.
    /// </summary>
    [DataMember(Name = "Link")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Link))]
    private EntityReference<Outlet> LinkReference { get; set; }

    /// <inheritdoc />
    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);
        // Reports an error when no outlet is referenced, after the shared rule checks have run.
        context.CheckEntityReferenceIsNotNull(this, this.LinkReference);
    }
}
