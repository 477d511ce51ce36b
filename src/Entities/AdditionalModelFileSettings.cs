using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// An extra file stored with the model configuration, given as a name and its text content.
    /// </summary>
    [DataContract(Name = "AdditionalModelFileSettings", Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    public class AdditionalModelFileSettings
    {
        /// <summary>
        /// Name of the file attached to the SWMM model
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        public string FileName { get; set; }

        /// <summary>
        /// Content of the file attached to the SWMM model.
        /// Will be written to the local file
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        public string FileContent { get; set; }
    }
}
