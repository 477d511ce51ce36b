using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Object defining a swmm divider
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), "Divider")]
    public class Divider : NodeSwmm
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Divider"/> class.
        /// </summary>
        public Divider()
        {
        }

        #region [ Properties ]
        /// <summary>
        /// Gets or sets the name of the diversion curve.
        /// </summary>        
        [ConfigurationPersistable]
        public string CurveName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ID of the diverted link.
        /// </summary>        
        [ConfigurationPersistable]
        public string DivertedLink
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the type of the divider.
        /// </summary>        
        [ConfigurationPersistable]
        public DividerType DividerType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the coefficient.
        /// </summary>        
        [ConfigurationPersistable]
        public double Coefficient
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Minimal flow at heigth.
        /// </summary>        
        [ConfigurationPersistable]
        public double MinFlow
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the height at minimal flow.
        /// </summary>        
        [ConfigurationPersistable]
        public double HeightWeir
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the divider parameters.
        /// </summary>        
        [ConfigurationPersistable]
        public double[] DividerParams
        {
            // Persisted as an array that may be null; no length is enforced here.
            get;
            set;
        }
        #endregion
    }
}
