using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Class representing an orifice.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), "Orifice")]
    public class Orifice : LinkSwmmControlRule
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Orifice"/> class.
        /// </summary>
        public Orifice()
        {
            // Created in the constructor so Section can be read or set right away without a null
            // check.
            SectionReference = new EntityReference<XSection>();
        }

        /// <summary>
        /// Gets or sets the section of the orifice opening.
        /// </summary>
        public XSection Section
        {
            get { return SectionReference.Instance; }
            set { SectionReference.Instance = value; }
        }

        /// <summary>
        /// Gets or sets the type of the orifice.
        /// </summary>
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), "Orificetype")]
        public OrificeType OrificeType
        { get; set; }

        /// <summary>
        /// Gets or sets the height of the orifice bottom above the inlet node invert (ft or m).
        /// </summary>
        [ConfigurationPersistable]
        public double? CrestHeight
        { get; set; }

        /// <summary>
        /// Gets or sets the discharge coefficient.
        /// </summary>
        [ConfigurationPersistable]
        public double DischargeCoefficient
        { get; set; }

        /// <summary>
        /// Gets or sets the time to open or close a gated orifice (hours).
        /// </summary>
        [ConfigurationPersistable]
        public double OpenCloseTime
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
