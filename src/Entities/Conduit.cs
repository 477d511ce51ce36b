using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Class representing a conduit.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), "Conduit")]
    public class Conduit : LinkSwmm
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Conduit"/> class.
        /// </summary>
        public Conduit()
        {
            // Created in the constructor so Section can be read or set right away without a null
            // check.
            SectionReference = new EntityReference<XSection>();
        }

        /// <summary>
        /// Gets or sets the cross-section of the conduit.
        /// </summary>
        public XSection Section
        {
            get { return SectionReference.Instance; }
            set { SectionReference.Instance = value; }
        }

        /// <summary>
        /// Gets or sets the conduit length (ft or m).
        /// </summary>
        [ConfigurationPersistable]
        public double Length
        { get; set; }

        /// <summary>
        /// Gets or sets the initial flow in the conduit (flow units).
        /// </summary>
        [ConfigurationPersistable]
        public double InitFlow
        { get; set; }

        /// <summary>
        /// Gets or sets the offset of the conduit invert above the inlet node invert (ft or m); null when not given.
        /// </summary>
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), "InletOffset")]
        public double? InletOffset
        { get; set; }

        /// <summary>
        /// Gets or sets the offset of the conduit invert above the outlet node invert (ft or m); null when not given.
        /// </summary>
        [ConfigurationPersistable]
        public double? OutletOffset
        { get; set; }

        /// <summary>
        /// Gets or sets the name of the inlet node.
        /// </summary>
        [ConfigurationPersistable]
        public string InletNodeName
        { get; set; }

        /// <summary>
        /// Gets or sets the name of the outlet node.
        /// </summary>
        [ConfigurationPersistable]
        public string OutletNodeName
        { get; set; }

        /// <summary>
        /// Gets or sets the section
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = "Section")]
        [LocalizableDisplayName(typeof(SwmmResources), "Section")]
        private EntityReference<XSection> SectionReference
        {
            get;
            set;
        }
    }
}
