using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Represents a PollutantSource in the Swmm entity.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.PollutantSource ) )]
    public class PollutantSource : ModelScalarDataSource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PollutantSource"/> class.
        /// </summary>
        public PollutantSource()
        {
            // The reference must exist before Pollutant is used, because both the getter and the
            // setter go through it. It is serialized under the name Pollutant.
            this.PollutantReference = new EntityReference<Pollutant>();
        }

        /// <summary>
        /// Returns of sets the instance of the pollutant.
        /// </summary>
        public Pollutant Pollutant
        {
            get => this.PollutantReference.Instance;
            set => this.PollutantReference.Instance = value;
        }

        /// <summary>
        /// The instance of the Pollutant entity.
        /// </summary>
        [DataMember(Name = nameof(Pollutant))]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.Pollutant ) )]
        private EntityReference<Pollutant> PollutantReference { get; set; }
    }
}
