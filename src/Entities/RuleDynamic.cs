namespace FendaVia.Influx.Swmm.Entities;

using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System.Runtime.Serialization;

/// <summary>
///     Represents a rule driven by inputs, attached to a link inside a SWMM hydraulic model.
/// </summary>
[DataContract(Name = "RuleDynamic", Namespace = SwmmModelNamespace.ValueV10)]
[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.RuleDynamic))]
public abstract class RuleDynamic : ControlRule
{
    protected RuleDynamic()
    {
        // A new rule gets a time-series hindcast input, while the forecast input stays null until
        // set.
        this.HindcastInput = new DynamicRuleInputTimeSeries();
        // The condition reference object always exists, so ConditionTimeSeries can be read without
        // a null check on the reference.
        this.ConditionTimeSeriesReference = new ScalarTimeSeriesReference();
    }

    /// <summary>
    ///     The rule input used in hindcast.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.HindcastInput))]
    public SwmmRuleInput HindcastInput { get; set; }

    /// <summary>
    ///     The rule input used in forecast.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.ForecastInput))]
    public SwmmRuleInput ForecastInput { get; set; }

    /// <summary>
    ///     The condition value for the activation of the rule.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.ConditionValue))]
    public double ConditionValue { get; set; }

    /// <summary>
    ///     The condition time series for the activation of the rule.
    /// </summary>
    [ShowTimeSeriesInHierarchy]
    public ScalarTimeSeries ConditionTimeSeries
    {
        get => this.ConditionTimeSeriesReference.Instance;
        set => this.ConditionTimeSeriesReference.Instance = value;
    }

    /// <summary>
    ///     The reference to the condition time series for the activation of the rule.
    /// </summary>
    [DataMember(Name = "ConditionTimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.ConditionTimeSeries))]
    private ScalarTimeSeriesReference ConditionTimeSeriesReference { get; set; }

    /// <summary>
    ///     Return the link attached to the Rule
    /// </summary>
    public abstract LinkSwmm AttachedLink { get; }

    /// <summary>
    ///     Return the attached link type
    /// </summary>
    public abstract string RuleType { get; }

    /// <summary>
    ///     Whether the condition for the activation of the rule is verified.
    /// </summary>
    /// <param name="time">The date time</param>
    public bool ConditionIsVerified(DateTime time)
    {
        // With no condition series configured the rule counts as always active.
        if (this.ConditionTimeSeries != null)
        {
            var data = this.ConditionTimeSeries.GetValidDataSample(time);

            // Exact floating-point equality: the sample must equal ConditionValue precisely, so a
            // condition of 1 matches 1.0 but not 0.9999. A missing or absent sample deactivates
            // the rule.
            if (data != null && data.IsNotMissing() && data.Value == this.ConditionValue)
            {
                return true;
            }

            return false;
        }

        return true;
    }

    /// <inheritdoc />
    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);

        // Only informational: a rule with neither input is still accepted.
        if (this.HindcastInput == null && this.ForecastInput == null)
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Information,
                SwmmResources.EmptyRTC));
        }
    }

    /// <inheritdoc />
    protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
    {
        base.OnValidate(context);

        // Checked at configuration-version level because the attached link is resolved per
        // subclass.
        if (this.AttachedLink == null)
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Warning, SwmmResources.NoLink));
        }
    }

    /// <summary>
    ///     Called when the entity is being saved before to be persisted in the repository.
    /// </summary>
    /// <param name="context">The entity saving context at the Influx level.</param>
    protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
    {
        // Finds the subclass's private LinkReference and the explicitly implemented ParentId by
        // name through reflection, so renaming either silently disables this step.
        base.OnSaveInfluxEntity(context);

        var properties = ReflectionHelper.GetProperties(this.GetType());

        //On récupère l'interface IEntityReference
        var linkReferenceConnection =
            properties.SingleOrDefault(e => e.Name == "LinkReference");

        //On récupère la propriété ParentId
        var parentIdProp = properties.SingleOrDefault(e => e.Name == "FendaVia.Em2s.IEntityBase.ParentId");

        // When the rule references a link by id, the rule takes the link's ParentId and is stored
        // under the same parent as its link.
        if (linkReferenceConnection?.GetValue(this) is IEntityReference conn)
        {
            //Si on trouve la propriété ParentId et surtout que l'identifiant du lien est présent
            if (conn.Id.HasValue && parentIdProp != null)
            {
                //On récupère l'instance du lien
                var l = context.Repository.Get(conn.Id.Value);

                //Donc on défini le ParentId de la règle sur le ParentId du lien
                parentIdProp.SetValue(this, l.ParentId);
            }
        }
    }
}
