/*
 * Wraps a single ModelScalarInput as a persisted entity, so that it can be configured and
 * serialised on its own.
 */
using System;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.Configurations;
using FendaVia.Influx.Execution;
using FendaVia.Em2s;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    [DataContract(Namespace = Consts.InfluxSwmmEntityAddress)]
	[LocalizableDisplayName(typeof(SwmmResources), Names.SwmmScalarInput)]
	public class SwmmScalarInput : InfluxEntity
    {
		/// <summary>
		/// Initialisation du module
		/// </summary>
		public SwmmScalarInput()
		{
			// A new wrapper starts with its own input, whose HoldTime is set to one hour.
			Input = new ModelScalarInput() { HoldTime = TimeSpan.FromHours(1) };
		}

		/// <summary>
		/// The whole input object is persisted, including the HoldTime given above.
		/// </summary>
		[ConfigurationPersistable]
		[DataMember]
		[LocalizableDisplayName(typeof(SwmmResources), Names.Input)]
		public ModelScalarInput Input { get; set; }
	}
}
