/*
 * Holds one pollutant's name and an on/off flag. Both are serialized as data members and marked
 * for configuration persistence, so they are saved with the configuration.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    [DataContract(Name = "PollutantSetting", Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.PollutantSetting))]
    public class PollutantSetting
    {
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Name))]
        [ConfigurationPersistable]
        public string Name { get; set; }

        /// <summary>
        /// The flag defaults to false, so a newly created setting stays disabled until it is set.
        /// </summary>
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.IsEnabled))]
        [ConfigurationPersistable]
        public bool IsEnabled { get; set; }
    }
}
