using FendaVia.Em2s;
using Lordetro.Em2s.Application.BuildingBlocks;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Object defining a junction
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), "Junction")]
    public class Junction : NodeSwmm
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Junction"/> class.
        /// </summary>
        public Junction()
        {
        }

        #region [ Properties ]

        /// <summary>
        /// Gets or sets the surcharge depth.
        /// </summary>
        [ConfigurationPersistable]
        public double SurchargeDepth
        {
            // The private setter means nothing outside this class assigns it; the value comes only
            // from persistence.
            get;
            private set;
        }

        #endregion
    }
}
