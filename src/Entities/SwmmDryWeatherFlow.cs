namespace FendaVia.Influx.Swmm.Entities;

using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

/// <summary>
///     Represent a dry weather flow inside a SWMM hydraulic model.
/// </summary>
[DataContract(Namespace = SwmmModelNamespace.ValueV10)]
[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SwmmDryWeatherFlow))]
public class SwmmDryWeatherFlow : IContextualValidatableObject
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="SwmmDryWeatherFlow" /> class.
    /// </summary>
    public SwmmDryWeatherFlow()
    {
        // Both start empty so Node and Patterns can be used immediately; Patterns exposes the live
        // collection, so adding to it changes what is persisted.
        this.NodeReference = new EntityReference<NodeSwmm>();
        this.PatternsCollection = new EntityCollection<Pattern>();
    }

    /// <summary>
    ///     Gets the linked model node.
    /// </summary>
    public NodeSwmm Node
    {
        get => this.NodeReference.Instance;
        set => this.NodeReference.Instance = value;
    }

    /// <summary>
    ///     Gets or sets the linked <see cref="IEntityReference{T}" /> to the underlying <see cref="NodeSwmm" />.
    /// </summary>
    [DataMember(Name = "Node")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Node))]
    private EntityReference<NodeSwmm> NodeReference { get; set; }

    /// <summary>
    ///     Gets or sets the base value of the flow.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Value))]
    public double Value { get; set; }

    /// <summary>
    ///     Gets a collection of <see cref="Pattern" />.
    /// </summary>
    public IList<Pattern> Patterns => this.PatternsCollection.Collection;

    /// <summary>
    ///     Gets or sets the collection of <see cref="Pattern" />.
    /// </summary>
    [DataMember(Name = "Patterns")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Patterns))]
    private EntityCollection<Pattern> PatternsCollection { get; set; }

    /// <inheritdoc />
    public virtual void Validate(IObjectValidationContext context)
    {
        // Only the node is required; Value and Patterns are not validated.
        context.CheckEntityReferenceIsNotNull(this, this.NodeReference);
    }
}
