using FendaVia.Em2s;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// The curve types in SWMM
    /// </summary>
    [LocalizableDisplayName(typeof(SwmmResources), nameof(CurveType))]
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    public enum CurveType
    {
        /// <summary>
        /// Curve applies to Storage Node shapes
        /// </summary>
        [EnumMember]
        STORAGE = 0,
        /// <summary>
        /// Curve applies to Divider Diversion
        /// </summary>
        [EnumMember]
        DIVIDER = 1,
        /// <summary>
        /// Curve applies to Pump Rate per number of wet wells
        /// </summary>
        [EnumMember]
        DIVERSION = 2,
        /// <summary>
        /// Tide depth to Correction
        /// </summary>
        [EnumMember]
        TIDAL = 3,
        /// <summary>
        /// Pump flows vs Wet well depth
        /// </summary>
        [EnumMember]
        PUMP1 = 4,
        /// <summary>
        /// Pump flows vs Net Head
        /// </summary>
        [EnumMember]
        PUMP2 = 5,
        /// <summary>
        /// Pump flows vs Tail height
        /// </summary>
        [EnumMember]
        PUMP3 = 6,
        /// <summary>
        /// Pump flows vs Inlet height
        /// </summary>
        [EnumMember]
        PUMP4 = 7,
        /// <summary>
        /// Control setting vs real-time feedback variable
        /// </summary>
        [EnumMember]
        CONTROL = 8,
        /// <summary>
        /// Conduit width vs depth ratio
        /// </summary>
        [EnumMember]
        SHAPE = 9,
        /// <summary>
        /// Discharge vs water depth for outlets, weirs, or orifices
        /// </summary>
        [EnumMember]
        RATING = 10,
    }
}
