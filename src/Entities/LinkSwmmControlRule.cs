using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Base of the links a control rule can regulate: pumps, orifices, weirs and outlets.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), "Link")]
    public class LinkSwmmControlRule : LinkSwmm
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LinkSwmmControlRule"/> class.
        /// </summary>
        public LinkSwmmControlRule()
        {
        }

        #region [ Properties ]

        /// <summary>
        /// Gets or sets a value indicating whether a flap gate prevents backflow through the link.
        /// </summary>
        [ConfigurationPersistable]
        public bool FlapGate
        {
            get;
            set;
        }

        #endregion
    }
}
