/*
 * Defines an injection node that brings one pollutant into the network. The inflow is read as a
 * concentration unless InflowType is changed. The pollutant is held in a private entity reference,
 * serialised as Pollutant. Validation checks that this reference is set, after the base node
 * checks.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    [DataContract(Namespace = Consts.InfluxSwmmEntityAddress)]
    [LocalizableDisplayName(typeof(SwmmResources), Names.SwmmPollutantInjectionNodeInflow)]
    public class SwmmPollutantInjectionNodeInflow : SwmmInjectionNode, IPollutantInjection, IContextualValidatableObject
    {
        /// <summary>
        /// Initialisation du module
        /// </summary>
        public SwmmPollutantInjectionNodeInflow()
        {
            // Sets concentration as the default inflow type for new instances.
            InflowType = PollutantInflowType.Concentration;
            // An empty reference lets the Pollutant getter and setter work before any pollutant is
            // set.
            PollutantReference = new EntityReference<Pollutant>();
        }

        /// <summary>
        /// Polluant lié
        /// </summary>
        public Pollutant Pollutant
        {
            get { return PollutantReference.Instance; }
            set { PollutantReference.Instance = value; }
        }

        /// <summary>
        /// This member is serialised under the public name Pollutant, even though it is private.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = nameof(Pollutant))]
        [LocalizableDisplayName(typeof(SwmmResources), Names.Pollutant)]
        private EntityReference<Pollutant> PollutantReference { get; set; }

        /// <summary>
        /// Type d'apport
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), Names.PollutantInflowType)]
        public PollutantInflowType InflowType { get; set; }

        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);

            // The pollutant check is added after the checks of SwmmInjectionNode.
            context.CheckEntityReferenceIsNotNull(this, PollutantReference);
        }

    }
}
