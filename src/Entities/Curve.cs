using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using CurveType = FendaVia.Influx.Swmm.Entities.CurveType;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Represents a Curve in the Swmm model.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.Curve))]
    public class Curve : InfluxEntity, ISwmmEntity     
    {
        /// <summary>
        /// Initializes a new instance of the Curve class.
        /// </summary>
        public Curve()
        {
            // The collection is created here because Values has a private setter, so callers can
            // only fill it through Add; without this it stays null and any Add throws. Each
            // element is one point held as an array of two values, X then Y.
            this.Values = new Collection<double[]>();
        }

        /// <summary>
        /// The curve name.
        /// </summary>
        [ConfigurationPersistable]
        public string UniqueIdentifier { get; set; }

        /// <summary>
        /// The type of curve.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.CurveType ) )]
        public CurveType CType { get; private set; }
    
        /// <summary>
        /// An array of X-Y data pairs that define the curve's shape.
        /// Consists of multiple arrays of 2 elements, each array consists of two values: X (x argument) and Y (f(x) value respectively). 
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.CurveValues ) )]
        public Collection<double[]> Values { get; private set; }
    }
}
