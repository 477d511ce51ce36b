using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Core;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.Configurations;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hydraulic;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Base of control rules; each forcing input becomes one time series fed into the rule
    /// evaluation, in collection order.
    /// </summary>
    [DataContract(Name = nameof(SwmmRuleInput), Namespace = Consts.InfluxSwmmEntityAddress)]
    [LocalizableDisplayName(typeof(SwmmResources), Names.SwmmRuleInput)]
    public abstract class SwmmRuleInput : FendaVia.Influx.Entities.ModelMixedInputDoubleBase
    {
        /// <summary>
        /// Initialisation du module
        /// </summary>
        public SwmmRuleInput()
        {
            // Starts empty rather than null so the InputCollection getter can enumerate it on a
            // new instance.
            Inputs = new Collection<SwmmForcingInput>();
        }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), $"{nameof(UseDiscreteMode)}")]
        public bool UseDiscreteMode { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(Inputs))]
        public Collection<SwmmForcingInput> Inputs { get; set; }

        /// <summary>
        /// Liste des calculs intermédiaires concaténés en entrée d'évaluation de la règle
        /// </summary>
        protected override IEnumerable<FendaVia.Influx.Entities.ModelMixedInputTimeSeries> InputCollection
        {
            // Projection is built afresh on each enumeration; an input whose TimeSeries is null is
            // passed through as is.
            get { return this.Inputs.Select(i => new FendaVia.Influx.Entities.ModelMixedInputTimeSeries(i.InputDataType, i.TimeSeries)); }
        }

        /// <summary>
        /// Les valeurs nulles dans les grilles d'entrée pour les rôles ne sont pas remplacées par les valeurs par défaut
        /// </summary>
        protected override bool ReplaceGridNullValuesByDefault
        {
            // Null cells in the input grids reach the rule unchanged, so rules must handle missing
            // values themselves.
            get { return false; }
        }
    }
} 
