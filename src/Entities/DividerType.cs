using FendaVia.Em2s;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// The divider types available in SWMM
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(DividerType))]
    public enum DividerType
    {
        /// <summary>
        /// Diverted flow = flow inflow beyond cutoff flow, up to diversion link capacity.
        /// </summary>
        [EnumMember]
        OVERFLOW,
        /// <summary>
        /// Diverted flow = inflow if below cutoff flow.
        /// </summary>
        [EnumMember]
        CUTOFF,
        /// <summary>
        /// Diverted flow determined by tabular curve.
        /// </summary>
        [EnumMember]
        TABULAR,
        /// <summary>
        /// Diverted flow = C*(Q_in-Q_cutoff)^1.5.
        /// </summary>
        [EnumMember]
        WEIR
    }
}
