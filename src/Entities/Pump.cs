using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// object defining a swmm pump
    /// </summary>
    [DataContract(Name = "PumpEntity", Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), "Pump")]
    public class Pump : LinkSwmmControlRule
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Pump"/> class.
        /// </summary>
        public Pump()
        {
            // The reference is created before any use so the PumpCurve accessors never dereference
            // null on a fresh pump.
            PumpCurveReference = new EntityReference<Curve>();
            AvailabilityTimeSeriesReference = new ScalarTimeSeriesReference();
        }
        /// <summary>
        /// Gets or sets the pump curve.
        /// </summary>        
        public Curve PumpCurve
        {
            // Reads and writes pass through the reference, which is what gets persisted under the
            // data member name "PumpCurve".
            get { return PumpCurveReference.Instance; }
            set { PumpCurveReference.Instance = value; }
        }

        /// <summary>
        /// Gets or sets the availability time series of the pump; the pump groups sum it.
        /// </summary>
        public ScalarTimeSeries AvailabilityTimeSeries
        {
            get { return AvailabilityTimeSeriesReference.Instance; }
            set { AvailabilityTimeSeriesReference.Instance = value; }
        }


        /// <summary>
        /// Gets or sets the startup depth.
        /// </summary>        
        public double StartUpDepth
        {
            // Startup depth, shut-off depth and initial status carry neither persistence nor
            // serialization attributes, so they are not saved with the pump.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the shut off depth.
        /// </summary>        
        public double ShutOffDepth
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [initialize status].
        /// </summary>        
        public bool InitStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the type of the curve.
        /// </summary>        
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), "CurveType")]
        public StorageCurveType CurveType
        {
            // The setter is private and nothing here assigns it, so the value only comes from
            // persistence or deserialization.
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the pump curve.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = "PumpCurve")]
        [LocalizableDisplayName(typeof(SwmmResources), "PumpCurve")]
        private EntityReference<Curve> PumpCurveReference
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the reference to the availability time series.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = nameof(AvailabilityTimeSeries))]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.AvailabilityTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Available)]
        private ScalarTimeSeriesReference AvailabilityTimeSeriesReference
        {
            get;
            set;
        }
        #region [ Methods ]

        /// <summary>
        /// Initializes the references.
        /// </summary>
        private void InitReferences()
        {
            // Only this class can call this private method, and nothing shown calls it.
            PumpCurveReference = new EntityReference<Curve>();
        }

        #endregion
    }
}
