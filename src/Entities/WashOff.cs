using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Represents a WashOff.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.WashOff ) )]
    public class WashOff
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WashOff"/> class.
        /// </summary>
        public WashOff()
        {
            // A new washoff starts with no washoff function and an empty pollutant reference, so
            // Pollutant returns whatever that reference holds until one is set.
            this.Function = WashOffFunction.NONE;
            this.PollutantReference = new EntityReference<Pollutant>();
        }

        /// <summary>
        /// The Pollutant entity.
        /// </summary>
        public Pollutant Pollutant
        {
            // The Pollutant property is not serialized itself; it passes reads and writes through
            // to PollutantReference, which is persisted under the name Pollutant.
            get => this.PollutantReference.Instance;
            set => this.PollutantReference.Instance = value;
        }
        
        /// <summary>
        /// Wash off function. Types are: EXP for exponential, RC for rating curve, and EMC for event mean concentration, NONE for no washoff.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.WashOffFunction ) )]
        public WashOffFunction Function { get; set; }

        /// <summary>
        /// The washoff coefficient (EXP), the average concentration of the pollutant in runoff (EMC), or a multiplying factor applied to the runoff rate (RC).
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.Coefficient ) )]
        public double Coefficient { get; set; }

        /// <summary>
        /// The rainfall rate or rainfall depth P raised to this exponent is used to compute the washoff of a pollutant.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.Exponent ) )]
        public double Exponent { get; set; }

        /// <summary>
        /// The percent removal of a pollutant achieved by a simulated street cleaning (SWEEPING) of the land surface.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.CleaningEfficiency ) )]
        public double CleaningEfficiency { get; set; }

        /// <summary>
        /// The percent removal of the pollutant achieved by a BMP unit operation.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.BMPEfficiency ) )]
        public double BMPEfficicency { get; set; }

        /// <summary>
        /// The instance of the pollutant entity.
        /// </summary>
        [DataMember(Name = nameof(Pollutant))]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.Pollutant ) )]
        [System.ComponentModel.DataAnnotations.Required]
        private EntityReference<Pollutant> PollutantReference { get; set; }
    }
}
