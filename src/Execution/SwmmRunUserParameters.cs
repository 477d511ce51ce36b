using FendaVia.Influx.Execution.TasksManagement;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Execution
{
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    public class SwmmRunUserParameters : TaskUserParameters
    {
        /// <summary>
        /// Both spans default to 2 minutes; MinimalHindcastMinutes is left at 0 unless set.
        /// </summary>
        public SwmmRunUserParameters()
        {
            // With the defaults and a TimeOfForecast of 12:00, the run starts at 11:58.
            HindcastMinutes = 2;
            ForecastMinutes = 2;
        }

        /// <summary>
        /// Gets or sets the the time used as the end of the calculation and whom results are exported 
        /// </summary>
        [DataMember]
        public DateTime TimeOfForecast { get; set; }

        /// <summary>
        /// An option that allows the simulation to ignore a hot start file
        /// </summary>
        [DataMember]
        public bool ColdStart { get; set; }

        /// <summary>
        /// The minimal number of minutes before the TimeOfForecast in order to calculate the hotstart.
        /// The calculation starts at TimeOfForecast - HindcastMinutes, but also depends on the
        /// timestep of the hotstart in the database. If no hotstart is found in the database with timestamp inferior or equal
        /// to TimeOfForecast - HindcastMinutes, the calculation will start at TimeOfForecast - MinimalHindcastMinutes
        /// </summary>
        [DataMember]
        public int MinimalHindcastMinutes { get; set; }

        /// <summary>
        /// The number of minutes before the TimeOfForecast at which the calculation starts.
        /// The final hotstart is calculated at TimeOfForecast - ForecastMinutes
        /// </summary>
        [DataMember]
        public int HindcastMinutes { get; set; }

        /// <summary>
        /// The end time of the calculation.
        /// </summary>
        [DataMember]
        public int ForecastMinutes { get; set; }
    }
}
