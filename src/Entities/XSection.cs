using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Defines the XSection in the Swmm entity.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.XSection ) )]
    public class XSection : InfluxEntity, ISwmmEntity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XSection"/> class.
        /// </summary>
        public XSection()
        {
            // The collection is created here because the setter is private; an empty collection
            // means no geometric parameters have been given yet.
            this.GeometricParameters = new Collection<double>();
        }

        /// <summary>
        /// Uniquely identifiable symbol.
        /// </summary>
        [ConfigurationPersistable]
        public string UniqueIdentifier { get; set; }

        /// <summary>
        /// The shape of the cross section.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.SectionShape ) )]
        public SectionShape SectionType { get; set; }

        /// <summary>
        /// Links with multiple barrels identify the number of individual barrels here, or the number of barrels contained in a multi-barrel culvert. Leave blank if the link only contains one barrel.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.SectionBarrel ) )]
        public double? Barrel { get; set; }

        /// <summary>
        /// The list of geometric parameters. The number and meaning of these parameters depends on the form of the cross section.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.GeometricParams ) )]
        public Collection<double> GeometricParameters { get; private set; }
    }
}
