/*
 * Describes a SWMM model entity: scheduler settings, report step and other run time spans, the raw
 * model file bytes, a forecast filter and a flag for binary output.
 */
using FendaVia.Em2s;
using System;

namespace FendaVia.Influx.Swmm.Entities
{
    public interface ISwmmModel : IInfluxEntity
    {
       InfluxSchedulerConfiguration InfluxScheduler { get; set; }

       TimeSpan ReportStep { get; set; }

       TimeSpan HindCastOffset { get; set; }

       TimeSpan Timeout { get; set; }

       TimeSpan Forecast { get; set; }

       TimeSpan Initialization { get; set; }

       TimeSpan RunHistoryToKeep { get; set; }

       byte[] FileContent { get; set; }

       ForecastFilter ForecastFilter { get; set; }

       bool UseBinaryOutput { get; set; }
    }
}
