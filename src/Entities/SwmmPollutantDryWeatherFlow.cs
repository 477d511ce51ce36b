/*
 * Extends dry-weather flow with a link to one pollutant. The pollutant is persisted through a
 * private entity reference that is serialised as Pollutant. Validation adds a check that this
 * reference is set.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.TimeSeries;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    [DataContract(Namespace = Consts.InfluxSwmmEntityAddress)]
    [LocalizableDisplayName(typeof(SwmmResources), Names.SwmmPollutantDryWeatherFlow)]
    public class SwmmPollutantDryWeatherFlow : SwmmDryWeatherFlow, IPollutantInjection, IContextualValidatableObject
    {
        public SwmmPollutantDryWeatherFlow()
        {
            // Creating the empty reference lets the Pollutant accessors work before a pollutant is
            // chosen.
            PollutantReference = new EntityReference<Pollutant>();
        }

        public Pollutant Pollutant
        {
            get { return PollutantReference.Instance; }
            set { PollutantReference.Instance = value; }
        }

        /// <summary>
        /// The private member is serialised as Pollutant, matching the public accessor's name.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = nameof(Pollutant))]
        [LocalizableDisplayName(typeof(SwmmResources), Names.Pollutant)]
        private EntityReference<Pollutant> PollutantReference { get; set; }

        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);

            // The pollutant check runs only after the inherited checks.
            context.CheckEntityReferenceIsNotNull(this, PollutantReference);
        }
    }
}
