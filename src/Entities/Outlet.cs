using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Object defining a swmm outlet
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), "Outlet")]
    public class Outlet : LinkSwmmControlRule
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Outlet"/> class.
        /// </summary>
        public Outlet()
        {
        }

        #region [ Properties ]        

        /// <summary>
        /// Gets or sets the type of the outlet.
        /// </summary>        
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), "OutletType")]
        public OutletType OutletType
        {
            // Only this property carries a DataMember attribute here, so it is the one outlet
            // setting written by data contract serialization; the others rely on configuration
            // persistence or neither.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the tabulated curve.
        /// </summary>        
        public string CurveName
        {
            // Neither persisted nor serialized, so the curve name is lost when the outlet is saved
            // or sent.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the coefficient.
        /// </summary>        
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), "Coefficient")]
        public double Coefficient
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the exponent.
        /// </summary>        
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), "Exponent")]
        public double Exponent
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the inlet offset.
        /// </summary>        
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), "InletOffset")]
        public double? InletOffset
        {
            // Nullable so an unset offset stays distinct from an explicit zero.
            get;
            set;
        }
        #endregion
    }
}
