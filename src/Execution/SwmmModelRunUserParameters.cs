/*
 * Adds serializable hindcast and forecast window lengths to the general hydraulic model run user
 * parameters for SWMM runs.
 */
using FendaVia.Influx.Model.Hydraulic;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Execution
{
    [DataContract(Namespace = "http://schemas.example/influx/swmm/1.0.0")]
    public class SwmmModelRunUserParameters : HydraulicModelRunUserParameters
    {
        [DataMember]
        public TimeSpan HindcastPeriod { get; set; }

        [DataMember]
        public TimeSpan ForecastPeriod { get; set; }
    }
}
