using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Object defining a swmm outfall
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), "Outfall")]
    public class Outfall : NodeSwmm
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Outfall"/> class.
        /// </summary>
        public Outfall()
        {
        }

        #region [ Properties ]

        /// <summary>
        /// Gets or sets the type of the outfall.
        /// </summary>
        [ConfigurationPersistable]
        public OutfallType OutfallType
        {
            // The outfall type and the fixed stage value are persisted separately; nothing here
            // ties one to the other.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the value if [fixed stage] is set.
        /// </summary>
        [ConfigurationPersistable]
        public double FixedStageValue
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether [flap gate].
        /// </summary>
        [ConfigurationPersistable]
        public bool FlapGate
        {
            // The setter is private and nothing here assigns it, so the flap gate value comes only
            // from persistence.
            get;
            private set;
        }

        #endregion
    }
}
