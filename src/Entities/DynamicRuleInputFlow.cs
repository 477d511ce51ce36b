namespace FendaVia.Influx.Swmm.Entities;

using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System.Runtime.Serialization;

/// <summary>
///     Represents an input from a node, converting a data to a flow between two nodes inside a SWMM hydraulic model
///     bound to a rule, in the exact same way as a RTC rule.
/// </summary>
[DataContract(Namespace = SwmmModelNamespace.ValueV10)]
[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.DynamicRuleInputFlow))]
public class DynamicRuleInputFlow : SwmmRuleInput, IContextualValidatableObject, IDynamicPIDRule
{
    /// <summary>
    /// The link and PID objects start non-null, so the Link getter and callers reading PID do not
    /// fail on a freshly built input.
    /// </summary>
    public DynamicRuleInputFlow()
    {
        this.LinkReference = new EntityReference<LinkSwmm>();
        this.PID = new SwmmPID();
    }

    /// <summary>
    /// Persisted under the member name "pID", so renaming the property keeps stored configurations
    /// readable only if this name stays.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember(Name = "pID")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SwmmPID))]
    public SwmmPID PID { get; set; }

    /// <summary>
    ///     The link, representing the link between two nodes.
    /// </summary>
    public LinkSwmm Link
    {
        get => this.LinkReference.Instance;
        set => this.LinkReference.Instance = value;
    }

    /// <summary>
    ///     The linked <see cref="IEntityReference{T}" /> to the underlying <see cref="LinkSwmm" />.
    /// </summary>
    [DataMember(Name = "LinkPID")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.LinkPID))]
    private EntityReference<LinkSwmm> LinkReference { get; set; }

    /// <inheritdoc />
    public override void Validate(IObjectValidationContext context)
    {
        base.Validate(context);

        // A deserialized instance can lack the reference; the warning is reported and the method
        // returns so the next check is never handed a null reference.
        if (this.LinkReference == null)
        {
            var message = StringHelper.FormatCurrentCulture(SwmmResources.EntityReferenceIsRequired,
                SwmmResources.LinkPID);

            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Warning, message));

            return;
        }

        // Reached only when the reference object exists; this checks that it actually points at a
        // link.
        context.CheckEntityReferenceIsNotNull(this, this.LinkReference);
    }
}
