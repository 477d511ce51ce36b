using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Swmm.Entities;

/// <summary>
///     Represents a SWMM inflow.
/// </summary>
/// <remarks>
///     Implement a node injection <see cref="InflowType" />.
/// </remarks>
[DataContract(Namespace = SwmmModelNamespace.ValueV10)]
[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SwmmInjection))]
public class SwmmInjectionNode : ModelScalarInput, IContextualValidatableObject
{
    /// <summary>
    /// Defaults: ratio 1 leaves data unchanged, no aggregation, flow data, and empty node and
    /// pattern references so their accessors work before assignment.
    /// </summary>
    public SwmmInjectionNode()
    {
        this.Ratio = 1;
        this.NodeReference = new EntityReference<NodeSwmm>();
        this.UseDefaultvalue = false;
        this.Aggregation = ModelInputAggregation.None;
        this.InputDataType = ModelInputDataSamplesTypes.Flow;
        this.BaseLinePatternReference = new EntityReference<Pattern>();
    }

    /// <summary>
    ///     Gets the node of the SWMM model instance.
    /// </summary>
    public NodeSwmm Node
    {
        get => this.NodeReference.Instance;
        set => this.NodeReference.Instance = value;
    }

    /// <summary>
    ///     Gets the baseline pattern. This pattern will be used to multiply the baseline value.
    /// </summary>
    public Pattern BaseLinePattern
    {
        get => this.BaseLinePatternReference.Instance;
        set => this.BaseLinePatternReference.Instance = value;
    }

    /// <summary>
    ///     Gets or sets the base line.
    /// </summary>
    [ConfigurationPersistable]
    [PositiveValue(excluded: false)]
    [DataMember]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Baseline))]
    public double BaseLine { get; set; }

    /// <summary>
    ///     Gets or sets the ratio to apply to the data read.
    /// </summary>
    /// <remarks>
    ///     <para>Can be used to change the sign of the input.</para>
    /// </remarks>
    [ConfigurationPersistable]
    [PositiveValue(excluded: false)]
    [DataMember]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Ratio))]
    public double Ratio { get; set; }

    /// <summary>
    ///     Whether a constant value of the data should be removed or not.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.RemoveConstantValue))]
    public bool RemoveConstantValue { get; set; }

    /// <summary>
    ///     Whether to send the input in discrete mode (values are not mean values of time-step but current values).
    /// </summary>
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.UseDiscreteMode))]
    public bool UseDiscreteMode { get; set; }

    /// <summary>
    /// Stored as "Node" so the persisted name stays independent of this private property's name.
    /// </summary>
    [DataMember(Name = "Node")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Node))]
    private EntityReference<NodeSwmm> NodeReference { get; set; }

    /// <summary>
    ///     Gets the reference to the baseline.
    /// </summary>
    [DataMember(Name = "BaseLinePattern")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.BaseLinePattern))]
    private EntityReference<Pattern> BaseLinePatternReference { get; set; }

    /// <inheritdoc />
    public override void Validate(IObjectValidationContext context)
    {
        // Only the node is required; the baseline pattern may stay unset.
        base.Validate(context);

        context.CheckEntityReferenceIsNotNull(this, this.NodeReference);
    }
}
