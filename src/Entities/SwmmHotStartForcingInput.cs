/*
 * Defines a scalar model input for hot-start forcing. By default it does not use the default
 * value, and its maximum ageing is one hour.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using FendaVia.Influx.TimeSeries;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    [DataContract(Namespace = Consts.InfluxSwmmEntityAddress)]
    [LocalizableDisplayName(typeof(SwmmResources), Names.SwmmHotStartForcingInput)]
    public class SwmmHotStartForcingInput : ModelScalarInput
    {
        /// <summary>
        /// Initialisation du module
        /// </summary>
        public SwmmHotStartForcingInput()
        {
            // Turns the default-value fallback off for new instances.
            UseDefaultvalue = false;
            // 1h de vieillissement max par défaut
            MaxAgeing = TimeSpan.FromHours(1);
        }

        /// <summary>
        /// PositiveValue with allowZero accepts a zero duration and rejects negative ones.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), Names.MaxAgeing)]
        [PositiveValue(allowZero: true)]
        public TimeSpan MaxAgeing { get; set; }
    }
}
