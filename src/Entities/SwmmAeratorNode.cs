/*
 * Defines a mixed input bound to one SWMM node, with persisted flags for removing constant values
 * and for discrete mode. The node is stored in a private entity reference that is serialised under
 * the name Node and reached through the public Node property. Validation runs the base input
 * checks first, then checks that a node is referenced.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Swmm;

namespace FendaVia.Influx.Swmm.Entities
{
    [DataContract(Namespace = Consts.InfluxSwmmEntityAddress)]
    [LocalizableDisplayName(typeof(SwmmResources), Names.SwmmInjection)]
    public class SwmmAeratorNode : SwmmMixedInput, IContextualValidatableObject
    {
        /// <summary>
        /// Initialisation du module
        /// </summary>
        public SwmmAeratorNode()
        {
            // Creating the empty reference here lets the Node getter and setter work before any
            // node is assigned.
            NodeReference = new EntityReference<NodeSwmm>();
            UseDefaultvalue = false;
            // Sets linear aggregation as the default for new instances.
            Aggregation = ModelInputAggregation.Linear;

        }

        public NodeSwmm Node
        {
            get => NodeReference.Instance;
            set => NodeReference.Instance = value;
        }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), $"{nameof(RemoveConstantValue)}")]
        public bool RemoveConstantValue { get; set; }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), $"{nameof(UseDiscreteMode)}")]
        public bool UseDiscreteMode { get; set; }

        /// <summary>
        /// The private member is serialised as Node, so persisted data uses the public property's
        /// name.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = nameof(Node))]
        [LocalizableDisplayName(typeof(SwmmResources), Names.Node)]
        private EntityReference<NodeSwmm> NodeReference { get; set; }

        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);

            context.CheckEntityReferenceIsNotNull(this, NodeReference);
        }
    }
}
