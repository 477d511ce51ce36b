/*
 * Rule input that pairs a PID setting with a SWMM node. The node is held through an entity
 * reference, and that reference is what gets persisted and serialized. The public Node property
 * only reads and writes the reference's instance. Validation checks the reference after the base
 * rules.
 */
namespace FendaVia.Influx.Swmm.Entities
{
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;

    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.DynamicRuleInputDepth))]
    public class DynamicRuleInputDepth : SwmmRuleInput, IContextualValidatableObject, IDynamicPIDRule
    {
        public DynamicRuleInputDepth()
        {
            // Both members start non-null, so Node and PID can be used straight after construction
            // without a null check.
            this.NodeReference = new EntityReference<NodeSwmm>();
            this.PID = new SwmmPID();
        }

        [ConfigurationPersistable]
        [DataMember(Name = "pID")]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SwmmPID))]
        public SwmmPID PID { get; set; }

        public NodeSwmm Node
        {
            get
            {
                return this.NodeReference.Instance;
            }

            set
            {
                this.NodeReference.Instance = value;
            }
        }

        [ConfigurationPersistable]
        [DataMember(Name = "NodePID")]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.NodePID))]
        private EntityReference<NodeSwmm> NodeReference { get; set; }

        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);

            // A missing reference object gets its own configuration error naming the node field.
            // Returning here keeps the null from being passed to CheckEntityReferenceIsNotNull
            // below.
            if (this.NodeReference == null)
            {
                var message = SwmmResources.EntityReferenceIsRequired.FormatCurrentCulture(SwmmResources.NodePID);
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Configuration, message));
                return;
            }

            context.CheckEntityReferenceIsNotNull(this, this.NodeReference);
        }
    }
}
