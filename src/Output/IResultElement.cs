namespace FendaVia.Influx.Swmm.Output
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Interface d'une variable d'un résultat.
    /// </summary>
    public interface IResultElement
    {
        /// <summary>
        /// Gets or sets nom de la variable.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets liste des polluants.
        /// </summary>
        List<ResultPollutant> Pollutants { get; set; }

        /// <summary>
        /// Method pour vérifier l'intégrité du resultat. Après qu'on ait rempli les resultats à partir des fichiers.
        /// </summary>
        /// <param name="start">Date de debut.</param>
        /// <param name="end">Date de fin.</param>
        void CheckIntegrity(DateTime start, DateTime end);
    }
}
