/*
 * Pairs a pollutant name with a flag that turns that pollutant's concentration variable on or off.
 * Both values are serialized and persisted with the configuration.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    [DataContract(Name = "PollutantVariableSetting", Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Variable))]
    public class PollutantVariableSetting
    {
        /// <summary>
        /// This is the only constructor, so creating an instance requires a name, which is stored
        /// as given.
        /// </summary>
        public PollutantVariableSetting(string pollutantName)
        {
            PollutantName = pollutantName;
        }

        /// <summary>
        /// The flag starts as false until it is set.
        /// </summary>
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.IsPollutantsConcentrationEnabled))]
        [ConfigurationPersistable]
        public bool IsPollutantsConcentrationEnabled { get; set; }

        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Name))]
        [ConfigurationPersistable]
        public string PollutantName { get; set; }
    }
}
