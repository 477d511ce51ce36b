using FendaVia.Influx.Swmm.Entities;
using System;

namespace FendaVia.Influx.Swmm.Project
{
    /// <summary>
    /// Interface d'une variable d'un résultat.
    /// </summary>
    public interface IResult
    {
        /// <summary>
        /// Gets or sets nom de la variable.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Method pour retourner la liste de valeurs des resultats.
        /// </summary>
        /// <param name="resultType"> le type de resultat.</param>
        /// <returns>Array of doubles.</returns>
        SampleDouble[] GetSamples(SwmmOutputType resultType);

        /// <summary>
        /// Method pour vérifier l'intégrité du resultat. Après qu'on ait rempli les resultats à partir des fichiers.
        /// </summary>
        /// <param name="start">Date de debut.</param>
        /// <param name="end">Date de fin.</param>
        /// <remarks>
        /// Conditions: Tous les valeurs doit être disponible avant la début de la période et juste après la fin de la période.
        /// </remarks>
        void CheckIntegrity(DateTime start, DateTime end);
    }
}
