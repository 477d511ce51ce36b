using System;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Defines a Pollutant in the Swmm entity.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.Pollutant ) )]
    public class Pollutant : InfluxEntity, ISwmmEntity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Pollutant"/> class.
        /// </summary>
        public Pollutant()
        {
        }

        /// <summary>
        /// The name of the pollutant.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.Name ) )]
        public string UniqueIdentifier { get; set; }

        /// <summary>
        /// The pollutant mass units. Options are MG for milligrams, UG, micrograms, #, for counts.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.Units ) )]
        public string Units { get; set; }

        /// <summary>
        /// The pollutant concentration in precipitation that falls onto a subcatchment before any runoff occurs.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.RainConcentration ) )]
        public double RainConcentration { get; set; }
        
        /// <summary>
        /// The pollutant concentration in groundwater flow from a subcatchment.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.GroundWaterConcentration ) )]
        public double GroundWaterConcentration { get; set; }

        /// <summary>
        /// The pollutant concentration in infiltration/inflow of RDII.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.InfiltrationInflowConcentration ) )]
        public double InfiltrationInflowConcentration { get; set; }

        /// <summary>
        /// The concentration of a pollutant in DWF that is not specified as an external hydrograph or inflow time series. A dry weather concentration of 0 does not apply to any specific pollutant in the pollutants object.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.DryWeatherSanitaryFlowConcentration ) )]
        public double DryWeatherSanitaryFlowConcentration { get; set; }

        /// <summary>
        /// Defines the pollutant concentration in the conveyance system's nodes and links at the start of the simulation.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.InitialConcentration ) )]
        public double InitialConcentration { get; set; }

        /// <summary>
        /// The decay coefficient used in the first-order decay reaction of a pollutant.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.DecayConcentration ) )]
        public double DecayCoefficient { get; set; }
        
        /// <summary>
        /// Determines whether a pollutant is associated only with snowmelt, in which cases it will have no concentration outside of a simulation's snowmelt analysis periods. Options are YES or NO.
        /// Snow-only pollutants such as salts or abrasives do not have concentrations in other periods of the simulation.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.SnowOnly ) )]
        public bool SnowOnly { get; set; }

        /// <summary>
        /// The name of the pollutant that acts as a surrogate for the value of the current one. The current pollutant's inflow, dry weather flow, rainfall, infiltration, and groundwater pollutant concentration will all be linked to the stated co-pollutant.
        /// The pollutant concentration of the co-pollutant is used to compute the dry weather flow concentration of the current pollutant.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.CoPollutant ) )]
        public string CoPollutant { get; set; }

        /// <summary>
        /// The fraction of the co-pollutant concentration that is applied to the current pollutant.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.CoFraction ) )]
        public double CoFraction { get; set; }

        /// <summary>
        /// Validates the co-pollutant reference and the pollutant name.
        /// </summary>
        /// <param name="context">The validation context.</param>
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);

            // Any exception from either check below, such as a null Name, is recorded on the
            // context as a validation error instead of ending validation.
            try
            {
                // Check if the the CoPollutant is actually a pollutant.
                if (!string.IsNullOrWhiteSpace(this.CoPollutant) && context.EntityStore.OfType<Pollutant>().SingleOrDefault(e => e.Name == this.CoPollutant) == null)
                {
                    string errorMessage = StringHelper.FormatInvariantCulture(SwmmResources.CoPollutantNotFound, this.CoPollutant, this.Name);
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Unspecified, errorMessage));
                }

                // Check spaces in names
                if (this.Name.Contains(' '))
                {
                    string errorMessage = StringHelper.FormatInvariantCulture(SwmmResources.NoSpaceAllowedForPollutant, this.Name);
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Unspecified, errorMessage));
                }
            }
            catch (Exception ex)
            {
                context.AddValidationExceptionError(this, ex);
            }
        }
    }
}
