/*
 * Groups storage pollutant initial conditions under one hydraulic model element as a persisted,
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
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.StoragePollutantConcentrationInitialConditions))]
    [DataContract(Namespace = Consts.DataContractNamespace)]
    public class StoragePollutantInitialConditions : HydraulicModelElement
    {
        /// <summary>
        /// Starting with an empty collection lets a new element take conditions through Add without
        /// first assigning a collection.
        /// </summary>
        public StoragePollutantInitialConditions()
        {
            Conditions = new Collection<StoragePollutantInitialCondition>();
        }



        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.StoragePollutantConcentrationInitialConditions))]
        [Em2sConfiguration.ConfigurationPersistable]
        [DataMember]
        public Collection<StoragePollutantInitialCondition> Conditions { get; set; }
    }
}
