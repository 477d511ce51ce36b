using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Class representing a simple weir.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), "Weir")]
    public class SwmmWeir : LinkSwmmControlRule
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SwmmWeir"/> class.
        /// </summary>
        public SwmmWeir()
        {
            // Created in the constructor so Section can be read or set right away without a null
            // check.
            SectionReference = new EntityReference<XSection>();
        }
        /// <summary>
        /// Gets or sets the section of the weir.
        /// </summary>        
        public XSection Section
        {
            // Section is a view over SectionReference; only the reference is persisted, under the
            // data member name "Section".
            get { return SectionReference.Instance; }
            set { SectionReference.Instance = value; }
        }

        /// <summary>
        /// Gets or sets the type of the weir.
        /// </summary>        
        [ConfigurationPersistable]
        public WeirType WeirType
        { get; set; }

        /// <summary>
        /// Gets or sets the height above inlet node invert of weir crest.
        /// </summary>        
        [ConfigurationPersistable]
        public double? CrestHeight
        { get; set; }

        /// <summary>
        /// Gets or sets the discharge coefficient in CFS units or CMS units if metric.
        /// </summary>        
        [ConfigurationPersistable]
        public double DischargeCoefficient
        { get; set; }

        /// <summary>
        /// Gets or sets the end contraction.
        /// </summary>        
        [ConfigurationPersistable]
        public double EndContraction
        { get; set; }

        /// <summary>
        /// Gets or sets the end coefficient for a broad-crested weir.
        /// </summary>        
        [ConfigurationPersistable]
        public double EndCoefficient
        { get; set; }
        /// <summary>
        /// Gets or sets the section
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = "Section")]
        [LocalizableDisplayName(typeof(SwmmResources), "Section")]
        protected EntityReference<XSection> SectionReference
        {
            // Protected so derived weir types can reach the reference directly.
            get;
            set;
        }
    }
}
