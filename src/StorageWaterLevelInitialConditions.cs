/*
 * Groups storage water level initial conditions under one hydraulic model element as a persisted,
 * serialized collection.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Influx.Model.Hydraulic;
using Em2sConfiguration=FendaVia.Em2s.Configuration;
using FendaVia.Influx.Swmm.Entities;

namespace FendaVia.Influx.Swmm
{
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.StorageWaterLevelInitialConditions))]
    [DataContract(Namespace = Consts.DataContractNamespace)]
    public class StorageWaterLevelInitialConditions : HydraulicModelElement
    {
        /// <summary>
        /// Creating the collection here lets callers add conditions to a new element right away.
        /// </summary>
        public StorageWaterLevelInitialConditions()
        {
            Conditions = new Collection<StorageWaterLevelInitialCondition>();
        }

        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.StorageWaterLevelInitialConditions))]
        [Em2sConfiguration.ConfigurationPersistable]
        [DataMember]
        public Collection<StorageWaterLevelInitialCondition> Conditions { get; set; }
    }
}
