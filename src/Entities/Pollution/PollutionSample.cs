using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FendaVia.Influx.Swmm.Entities.Pollution
{
    /// <summary>
    /// Représente une information de polution pour une période d'un catchment donné
    /// </summary>
    public class PollutionSample
    {
        /// <summary>
        /// Starts as non-forecast with an empty sample list, so callers set IsForecast themselves.
        /// </summary>
        public PollutionSample(String name, DateTime forecastTime)
        {
            this.Name = name;
            this.Samples = new List<DataSample<double>>();
            this.ForecastTime = forecastTime;
            this.IsForecast = false;
        }

        /// <summary>
        /// Collection des samples liés à une prédiction de données (Par exemple la météo)
        /// </summary>
        public List<DataSample<double>> Samples { get; set; }
        
        /// <summary>
        /// ForecastTime - L'heure à laquelle les forecast sont considérés comme disponibles
        /// </summary>
        public DateTime ForecastTime { get; set; }
        
        /// <summary>
        /// Est-ce que l'on a des données de forecast en plus des données historisées
        /// </summary>
        public bool IsForecast { get; set; }

        /// <summary>
        /// Le nom de la région
        /// </summary>
        public String Name { get; set; }
    }
}
