using System;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Defines a Raingage in the Swmm entity.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.Raingage ) )]
    public class Raingage : InfluxEntity, ISwmmEntity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Raingage"/> class.
        /// </summary>
        public Raingage()
        {
            // Defaults apply to a new gage: a 5 minute interval, readings taken as intensity, and
            // a multiplier of 1 so readings are used unchanged.
            this.Interval = TimeSpan.FromMinutes(5);
            this.RForm = RaingageForm.INTENSITY;
            this.SCF = 1;
        }
        
        /// <summary>
        /// The rain gage's unique name.
        /// </summary>
        [ConfigurationPersistable]
        public string UniqueIdentifier { get; set; }

        /// <summary>
        /// The format of the data provided by the rain gage. Options are VOLUME, for precipitation accumulation over each recording period (e.g., inches or millimeters), or INTENSITY, for precipitation rate (e.g., inches/hour or mm/hour).
        /// </summary>
        public RaingageForm RForm { get; set; }

        /// <summary>
        /// The time between gage readings in hh:mm.
        /// </summary>
        public TimeSpan Interval { get; set; }

        /// <summary>
        /// A multiplier applied to all precipitation readings.
        /// </summary>
        public double SCF { get; set; }

        /// <summary>
        /// The source of rainfall data.
        /// </summary>
        public RainfallDataType RainfallDataType { get; set; }

        /// <summary>
        /// The name of a time series where the gage's precipitation data are stored. Required when the source is TIMESERIES, optional when FILE is the source.
        /// </summary>
        public string TSName { get; set; }
        
        /// <summary>
        /// The name of a rain data file where the time series is stored. Required when the source is FILE, optional when TIMESERIES is the source.
        /// </summary>
        public string FileName { get; set; }
        
        /// <summary>
        /// The station name of the precipitation data within the FILE where the gage's precipitation is to be found. Optional when FILE is the source.
        /// </summary>
        public string StationName { get; set; }

        /// <summary>
        /// The rainfall data's units. Options are IN for inches, MM for millimeters, and SI for SWMM5's current default units. Optional when FILE is the source.
        /// SI means LPS (for US) or mm (for SI).
        /// </summary>
        public double Units { get; set; }
    }
}
