/*
 * Describes one pollution reading as the API's JSON gives it: a time, a value, a validation time
 * and a validity code, each mapped by its DataContract member name.
 */
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities.Pollution
{
    /// <summary>
    /// Représente une donnée de pollution renvoyée par l'API
    /// </summary>
    [DataContract]
    public class PollutionData
    {
        public PollutionData()
        {
        }

        [DataMember(Name = "time")]
        public DateTime Time { get; set; }

        [DataMember(Name = "value")]
        public double Value { get; set; }

        [DataMember(Name = "validationTime")]
        public DateTime ValidationTime { get; set; }

        /// <summary>
        /// The API provider marks a sample valid only when this is 0; any other code makes the
        /// sample invalid.
        /// </summary>
        [DataMember(Name = "validity")]
        public int Validity { get; set; }
    }
}
