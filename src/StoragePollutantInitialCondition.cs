/*
 * Describes one named pollutant initial condition for a storage: a pollutant name plus a required
 * storage input, all persisted with the configuration and serialized as data members.
 */
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using FendaVia.Em2s;
using Em2sConfiguration = FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Swmm.Entities;

namespace FendaVia.Influx.Swmm
{
    [LocalizableDisplayName(typeof(SwmmResources),nameof(SwmmResources.StoragePollutantConcentrationInitialCondition))]
    [DataContract(Namespace = Consts.DataContractNamespace)]
    public class StoragePollutantInitialCondition
    {
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Name))]
        [Em2sConfiguration.ConfigurationPersistable]
        [DataMember]
        public string? Name { get; set; }

        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Pollutant))]
        [Em2sConfiguration.ConfigurationPersistable]
        [DataMember]
        public string? Pollutant { get; set; }

        /// <summary>
        /// The serialized member name is fixed to the property name. Required only marks the input
        /// for data annotation validation, because the class adds no validation of its own.
        /// </summary>
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.StorageWaterLevelInput))]
        [Em2sConfiguration.ConfigurationPersistable]
        [DataMember(Name =nameof(StorageInput))]
        [Required]
        public StorageWaterLevelInitialConditionInput? StorageInput { get; set; }
    }
}
