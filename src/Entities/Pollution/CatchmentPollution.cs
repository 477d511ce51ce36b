/*
 * Holds one catchment's named list of pollution readings, as read from one element of the JSON
 * array the pollution API returns.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities.Pollution
{
    [DataContract]
    public class CatchmentPollution
    {
        public CatchmentPollution()
        {
            // Starts empty, so a catchment whose JSON has no data member still has a list, and
            // Data.Count reads as zero.
            Data = new List<PollutionData>();
        }

        [DataMember(Name = "data")]
        public List<PollutionData> Data { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
