using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Represents a Subcatchment in the Swmm entity.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.Subcatchment ) )]
    public class Subcatchment : InfluxEntity, ISwmmEntity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Subcatchment"/> class.
        /// </summary>
        public Subcatchment()
        {
        }
        
        /// <summary>
        /// The subcatchment unique name or identifier.
        /// </summary>
        [ConfigurationPersistable]
        public string UniqueIdentifier { get; set; }

        /// <summary>
        /// Returns or sets the identifier that defines a mapping between a hydraulic tank object
        /// and a swmm subcatchment.
        /// </summary>
        [DataMember]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.NodeId ))]
        [ConfigurationPersistable]
        public string NodeId { get; set; }
        
        /// <summary>
        /// Name of a rain gage providing precipitation data for the subcatchment. If no gage is indicated then a gage must be assigned through the Raingage entity.
        /// </summary>
        public string RainGage { get; set; }

        /// <summary>
        /// Total subcatchment area in acres or hectares (depending on the unit system). If specified in the Raingage, this value can be omitted.
        /// </summary>
        public double Area { get; set; }

        /// <summary>
        /// Percent of the subcatchment area that is IMPERMEABLE.
        /// </summary>
        public double PercentImperviousness { get; set; }
        
        /// <summary>
        /// Characteristic overland flow path width (ft or meters) when water flows over ground surface. If the width is not known directly find it as 43,560 (4840) times the subcatchment's area in acres or hectares divided by the length of all the sub-catchment's overland flow paths (streets and gutters) in feet or meters or 10,000 times the area in hectares divided by overland flow path length in meters. The width value is only used to compute the maximum possible infiltration rate for the subcatchment.
        /// </summary>
        public double Width { get; set; }
        
        /// <summary>
        /// The Subcatchment slope in direction of overland flow (percent).
        /// </summary>
        public double Slope { get; set; }

        /// <summary>
        /// Characteristics overland flow path length in feet (or meters) (optional).
        /// </summary>
        public double Clength { get; set; }
    }
}
