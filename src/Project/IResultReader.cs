using System;

namespace FendaVia.Influx.Swmm.Project
{
    /// <summary>
    /// Interface pour lire un fichier des résultats.
    /// </summary>
    public interface IResultReader
    {
        /// <summary>
        /// Method pour lire le contenue d'un fichier des résultats.
        /// </summary>
        /// <param name="filename">Le nom de fichier des résultats à lire.</param>
        /// <param name="start">Début de l'intervalle de temps des résultats à lire.</param>
        /// <param name="end">Fin de l'intervalle de temps des résultats à lire.</param>
        /// <returns>Array des résultats.</returns>
        IResult[] Read(string filename, DateTime start, DateTime end);
    }
}
