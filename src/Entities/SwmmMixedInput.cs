using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Core;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Mixed input whose samples are read as plain scalar doubles.
    /// </summary>
    [DataContract(Namespace = Consts.InfluxSwmmEntityAddress)]
    [LocalizableDisplayName(typeof(SwmmResources), Names.SwmmMixedInput)]
    public class SwmmMixedInput : FendaVia.Influx.Entities.ModelMixedInputDouble
    {
        /// <summary>
        /// Retourne le tableau des échantillons constituants la série de valeur en double
        /// </summary>
        /// <param name="query">Les paramètres de lecture - début, fin du pas de temps</param>
        /// <returns></returns>
        new public DataSample<double>[] GetDataSamples(FendaVia.Influx.Entities.ModelInputDataQuery query)
        {
            return base.GetScalarDataSamples(query);
        }
    }
}
