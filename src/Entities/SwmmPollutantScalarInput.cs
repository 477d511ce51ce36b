/*
 * Defines a scalar model input tied to one pollutant. Its defaults are: no default-value fallback,
 * constant interpolation between points, linear aggregation and a one-hour maximum ageing. The
 * pollutant is kept in a private entity reference, serialised as Pollutant.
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
    [LocalizableDisplayName(typeof(SwmmResources), Names.SwmmPollutantScalarInput)]
    public class SwmmPollutantScalarInput : ModelScalarInput
    {
        /// <summary>
        /// Initialisation du module
        /// </summary>
        public SwmmPollutantScalarInput()
        {
            UseDefaultvalue = false;
            // With constant interpolation, each value holds as a step until the next point.
            InterpolationType = ModelInputTimeSeriesStepType.Constant;
            // Linear aggregation is the default for new instances.
            Aggregation = ModelInputAggregation.Linear;
            PollutantReference = new EntityReference<Pollutant>();
            // A new input starts with a maximum ageing of one hour.
            MaxAgeing = TimeSpan.FromHours(1);
        }

        /// <summary>
        /// PositiveValue allows zero and rejects negative durations.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), Names.MaxAgeing)]
        [PositiveValue(allowZero: true)]
        public TimeSpan MaxAgeing { get; set; }

        /// <summary>
        /// Polluant lié
        /// </summary>
        public Pollutant Pollutant
        {
            get { return PollutantReference.Instance; }
            set { PollutantReference.Instance = value; }
        }

        /// <summary>
        /// This is serialised as Pollutant, so stored data uses the accessor's name.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = nameof(Pollutant))]
        [LocalizableDisplayName(typeof(SwmmResources), Names.Pollutant)]
        private EntityReference<Pollutant> PollutantReference { get; set; }
    }
}
