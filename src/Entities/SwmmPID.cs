/*
 * Holds the three persisted coefficients of a PID setting: proportional, derivative and integral.
 * The class has no behaviour of its own; other code reads these values.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    [DataContract(Namespace = Consts.InfluxSwmmEntityAddress)]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmPID))]
    public class SwmmPID
    {
        /// <summary>
        /// Initialisation du module
        /// </summary>
        public SwmmPID()
        {
            // Only Proportional is set here, but Derivative and Integral also start at the double
            // default of 0. A new instance therefore has all three coefficients at zero.
            Proportional = 0d;
        }

        /// <summary>
        /// Coefficient proportionnel
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(Proportional))]
        public double Proportional { get; set; }

        /// <summary>
        /// Coefficient dérivé
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(Derivative))]
        public double Derivative { get; set; }

        /// <summary>
        /// Coefficient intégral
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(Integral))]
        public double Integral { get; set; }
    }
}
