using FendaVia.Em2s;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hydraulic;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities.Pollution
{
    /// <summary>
    /// Source of per-catchment pollution series for a period. Returned samples may mix observed and
    /// forecast series.
    /// </summary>
    [LocalizableDisplayName(typeof(SwmmResources), Names.PollutionProvider)]
    [DataContract(Name=Names.PollutionProvider, Namespace = Consts.InfluxSwmmEntityAddress)]
    public abstract class PollutionProvider
    {
        /// <summary>
        /// Récupère les données de pollution pendant une période
        /// </summary>
        /// <param name="context">Contexte de la tache en cours</param>
        /// <param name="startTime">Date de début</param>
        /// <param name="endTime">Date de fin</param>
        /// <returns>PollutionSample[] - Un tableau d'objet PollutionSample représentant les datas de pollution pour différents catchments</returns>
        public abstract PollutionSample[] GetData(IInfluxTaskExecutionContext context, DateTime startTime, DateTime endTime);
    }
}
