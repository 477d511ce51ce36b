using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Class representing a storage unit, a specific type of node in the swmm model.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), "StorageUnit")]
    public class StorageUnit : NodeSwmm, IForcingInputHead
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StorageUnit"/> class.
        /// </summary>
        public StorageUnit()
        {
            // Both are created in the constructor so StorageCurve and CurveParameters are never
            // null on a new instance.
            StorageCurveReference = new EntityReference<Curve>();
            CurveParameters = new Collection<double>();
        }

        /// <summary>
        /// Gets the head Forced Force ModelScalarInput
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), "HeadHotstratConstraint")]
        public ModelScalarInput HeadForceTimeSeries { get; set; }

        /// <summary>
        /// Gets or sets the quality forced pollutant inputs.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), "QualityForceTimeSeries")]
        public SwmmPollutantScalarInput[] QualityForceTimeSeries { get; set; }

        /// <summary>
        /// Gets or sets the storage curve.
        /// </summary>        
        public Curve StorageCurve
        {
            // StorageCurve delegates to the reference, which is serialized under the data member
            // name "StorageCurve".
            get => StorageCurveReference.Instance;
            set => StorageCurveReference.Instance = value;
        }

        /// <summary>
        /// Gets the evaporation factor.
        /// </summary>        
        [ConfigurationPersistable]
        public double EvaporationFactor { get; private set; }

        /// <summary>
        /// Gets the curve parameters.
        /// </summary>        
        [ConfigurationPersistable]
        public Collection<double> CurveParameters { get; private set; }

        /// <summary>
        /// Gets the type of the curve.
        /// </summary>        
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), "CurveType")]
        public StorageCurveType CurveType { get; private set; }

        /// <summary>
        /// Private backing reference; the public StorageCurve property reads and writes through it.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = "StorageCurve")]
        [LocalizableDisplayName(typeof(SwmmResources), "CurveReference")]
        private EntityReference<Curve> StorageCurveReference { get; set; }
    }
}
