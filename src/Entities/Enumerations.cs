using FendaVia.Em2s;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// The type of orifice supported by SWMM
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), "Orificetype")]
    public enum OrificeType
    {
        /// <summary>
        /// The Bottom type
        /// </summary>
        [EnumMember]
        BOTTOM,
        /// <summary>
        /// The Side type
        /// </summary>
        [EnumMember]
        SIDE
    }

    /// <summary>
    /// OutfallType supported by SWMM
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(OutfallType))]
    public enum OutfallType
    {
        /// <summary>
        /// Outfall flow discharges freely as computed by the conveyance hydraulics.
        /// </summary>
        [EnumMember]
        FREE,
        /// <summary>
        /// The flow reaching the outfall is fix
        /// </summary>
        [EnumMember]
        FIXED,
        /// <summary>
        /// Outfall stage determined by normal flow water level.
        /// </summary>
        [EnumMember]
        NORMAL,
        /// <summary>
        /// Outfall stage is controlled by a level of a tidal curve 
        /// </summary>
        [EnumMember]
        TIDAL,
        /// <summary>
        /// Outfall varies with time based on the water level of the timeseries.
        /// </summary>
        [EnumMember]
        TIMESERIES
    }

    /// <summary>
    /// The Outlet Computation type specifies the way in which the outlet flow is computed.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(OutletType))]
    public enum OutletType
    {

        /// <summary>
        /// Tabular/Depth indicates that outlet flow is a function of both upstream nodes water depth (y) and the tail depth (t) using a tabular relationship. 
        /// </summary>
        [EnumMember]
        TABULAR_DEPTH,

        /// <summary>
        /// Tabular/Head indicates that the outlet flow is a function of both the upstream, downstream water elevations using a tabular relationship.
        /// </summary>
        [EnumMember]
        TABULAR_HEAD,

        /// <summary>
        /// Functional/Depth denotes that the flow out is a function of the difference between upstream node water depth (y) and tail depth (t) raised to a power
        /// </summary>
        [EnumMember]
        FUNCTIONAL_DEPTH,

        /// <summary>
        /// Functional/Head denotes that the flow out is a function of the difference between the upstream and downstream water elevations raised to a power
        /// </summary>
        [EnumMember]
        FUNCTIONAL_HEAD
    }

    /// <summary>
    /// Pattern Type
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(PatternType))]
    public enum PatternType
    {
        /// <summary>
        /// Hourly denotes that there is a time pattern for each hour of the day. 
        /// </summary>
        [EnumMember]
        HOURLY,

        /// <summary>
        /// Daily denotes that there is a time pattern for each day of the week with Sunday as the first day followed by Monday, etc.
        /// </summary>
        [EnumMember]
        DAILY,

        /// <summary>
        /// Monthly denotes that there is a time pattern for each month of the year with January as the first month followed by February, etc.
        /// </summary>
        [EnumMember]
        MONTHLY,

        /// <summary>
        /// Weekend denotes that there is a time pattern for Saturdays and for Sundays (and holidays); other days use a pattern of all 1.0 factors.
        /// </summary>
        [EnumMember]
        WEEKEND,
    }

    /// <summary>
    /// Pollutant type
    /// </summary>
    [DataContract(Name = "AggregationFunction", Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(PollutantInflowType))]
    public enum PollutantInflowType
    {
        /// <summary>
        /// The Concentration will keep dry weather flow as is 
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SwmmResources), nameof(SwmmResources.Concentration))]
        Concentration,

        /// <summary>
        /// The Mass will treat dry weather inputs as a mass
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SwmmResources), nameof(SwmmResources.Mass))]
        Mass
    }
    
    /// <summary>
    /// Whether rain gage data comes from a time series or from an external file.
    /// </summary>
    public enum RainfallDataType
    {
        [EnumMember]
        TIMESERIES,

        [EnumMember]
        FILE
    }

    /// <summary>
    /// The data about to record
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(RaingageForm))]
    public enum RaingageForm
    {
        /// <summary>
        /// Volume / time index
        /// </summary>
        [EnumMember]
        INTENSITY,
        /// <summary>
        /// Volume / time
        /// </summary>
        [EnumMember]
        VOLUME,
        /// <summary>
        /// Accumulated
        /// </summary>
        [EnumMember]
        CUMULATIVE,
    }

    /// <summary>
    /// The cross section Shapes
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SectionShape))]
    public enum SectionShape
    {
        /// <summary>
        /// Members are named like the SWMM keywords, so the member name can stand for the keyword
        /// in the file.
        /// </summary>
        [EnumMember]
        CIRCULAR,
        [EnumMember]
        RECT_CLOSED,
        [EnumMember]
        RECT_OPEN,
        [EnumMember]
        TRAPEZOIDAL,
        [EnumMember]
        TRIANGULAR,
        [EnumMember]
        HORIZ_ELLIPSE,
        [EnumMember]
        ARCH,
        [EnumMember]
        PARABOLIC,
        [EnumMember]
        POWER,
        [EnumMember]
        RECT_TRIANGULAR,
        [EnumMember]
        MODBASKETHANDLE,
        [EnumMember]
        EGG,
        [EnumMember]
        HORSESHOE,
        [EnumMember]
        GOTHIC,
        [EnumMember]
        CATENARY,
        [EnumMember]
        SEMIELLIPTICAL,
        [EnumMember]
        BASKETHANDLE,
        [EnumMember]
        SEMICIRCULAR,
        [EnumMember]
        CUSTOM,
        [EnumMember]
        FORCE_MAIN,
        [EnumMember]
        FILLED_CIRCULAR,
        [EnumMember]
        VERT_ELLIPSE,
        [EnumMember]
        RECT_ROUND,
        [EnumMember]
        IRREGULAR,
        [EnumMember]
        DUMMY
    }

    /// <summary>
    /// The type of calculation to use when measuring the volume of the storage node
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(StorageCurveType))]
    public enum StorageCurveType
    {
        /// <summary>
        /// The shape is defined by a table of curve
        /// </summary>
        [EnumMember]
        TABULAR,
        /// <summary>
        /// The shape and the properties are called SHAPE depends on a function
        /// </summary>
        [EnumMember] 
        FUNCTIONAL,
    }

    /// <summary>
    /// Selects which node water level result is used.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    public enum SwmmOutputType
    {
        /// <summary>
        /// water depth above node invert
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SwmmResources), nameof(SwmmResources.Depth))]
        Depth,
        
        /// <summary>
        /// water elevation
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SwmmResources), nameof(SwmmResources.Head))]
        Head,
    }

    /// <summary>
    /// WabhOff type
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), "WashOff")]
    public enum WashOffFunction
    {
        /// <summary>
        /// Pollutant buildup of the contaminant is washed off completely
        /// </summary>
        [EnumMember]
        NONE,

        /// <summary>
        /// Wash off is an exponential function of runoff rate. 
        /// </summary>
        [EnumMember]
        EXP,

        /// <summary>
        /// Wash off is directly proportional to runoff rate. 
        /// </summary>
        [EnumMember]
        RC,

        /// <summary>
        /// Wash off equals the product of runoff rate and pollutant concentration.
        /// </summary>
        [EnumMember]
        EMC
    }

    /// <summary>
    /// The type of weir supported by SWMM
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(WeirType))]
    public enum WeirType
    {
        /// <summary>
        /// Transverse: Weir crest is perpendicular to the direction of the flow in the channel or conduit.
        /// </summary>
        [EnumMember] TRANSVERSE,
        /// <summary>
        /// Side-flow: Weir crest is parallel with the direction of flow, and located in the wall of the channel or conduit.
        /// </summary>
        [EnumMember] SIDEFLOW,
        /// <summary>
        /// V-Notch or Triangular: Isosceles triangle with two equal sides and upright side vertical. 
        /// </summary>
        [EnumMember] V_NOTCH,
        /// <summary>
        /// The narrowest horizontal dimension is at the bottom, symmetric with the vertical centerline.
        /// </summary>
        [EnumMember] TRAPEZOIDAL
    }
}

namespace FendaVia.Influx.Swmm
{
    /// <summary>
    /// When generating forecast run or hindcast run
    /// </summary>
    public enum SwmmDynamicRuleType
    {
        /// <summary>
        /// Selects whether a forecast run or a hindcast run is generated.
        /// </summary>
        Hindcast,
        Forecast
    }
}
