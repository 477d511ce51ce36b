/*
 * Reuses the general initial condition input unchanged for storage water levels, under its own
 * display name and contract namespace.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Model.Hydraulic;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm
{
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.TimeSeries))]
    [DataContract(Namespace = Consts.DataContractNamespace)]
    public class StorageWaterLevelInitialConditionInput : InitialConditionInput
    {
    }
}
