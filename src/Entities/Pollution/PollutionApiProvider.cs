using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Swmm.Entities.Pollution
{
    /// <summary>
    /// Reads observed and forecast catchment pollution from two HTTP endpoints; leaving either URL
    /// blank skips that part without error.
    /// </summary>
    [DataContract(Namespace = Consts.InfluxSwmmEntityAddress)]
    [LocalizableDisplayName(typeof(SwmmResources), "API")]
    public class PollutionApiProvider : PollutionProvider
    {
        /// <summary>
        /// Url pour lister les polluants
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), Names.Url)]
        public string BaseUrl { get; set; }

        /// <summary>
        /// Url pour lister les polluants forecasts
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), Names.ForecastUrl)]
        public string ForecastUrl { get; set; }

        /// <summary>
        /// Durée de calcul du modèle pour calculer les forecast
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), Names.ForecastDuration)]
        public TimeSpan ForecastDuration { get; set; }

        /// <summary>
        /// Shared across instances; verbose traces log each URL that is called.
        /// </summary>
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        /// <summary>
        /// Récupère les données de l'API
        /// </summary>
        /// <param name="context">Contexte de la tache en cours</param>
        /// <param name="startTime">Date de début</param>
        /// <param name="endTime">Date de fin</param>
        /// <returns>Un tableau de PollutionSample[] avec les données de pollution pour les catchments définis</returns>
        public override PollutionSample[] GetData(IInfluxTaskExecutionContext context, DateTime startTime,DateTime endTime)
        {
            //Récupère les données réelles
            PollutionSample[] dataObserved = this.GetObservedData(context, startTime, endTime);

            //Récupère les données des prévisions
            PollutionSample[] dataForecasted = this.GetForecastData(context, startTime);

            //Fusionne les deux datas puis retourne le tableau des résutats
            List<PollutionSample> tmpData = new List<PollutionSample>();
            // Observed series come first, followed by forecast series; duplicate catchment names
            // are kept as separate entries.
            tmpData.AddRange(dataObserved);
            // Forecasts are requested from startTime only; endTime does not bound them, and their
            // span comes from ForecastDuration.
            tmpData.AddRange(dataForecasted);
            return tmpData.ToArray();
        }
        
        /// <summary>
        /// Retourne les forecast pour le temps t
        /// </summary>
        /// <param name="forecastTime">Temps</param>
        /// <returns>Un tableau de PollutionSample[] avec les données de pollution pour les catchments définis</returns>
        internal PollutionSample[] GetForecastData(IInfluxTaskExecutionContext context, DateTime forecastTime)
        {
            //Définie les données de sorties
            List<PollutionSample> result = new List<PollutionSample>();

            //Si on a pas d'URL de forecast, on reste convient qu'il n'y a pas de forecast mais pas bloquant
            if (string.IsNullOrWhiteSpace(this.ForecastUrl))
            {
                // Missing forecast URL yields an empty array, so GetData still returns the
                // observed data.
                return result.ToArray();
            }
            
            //Récupère l'URL finale
            string url = BuildFullForecastUrl(forecastTime);

            // Connexion au serveur
            TraceSource.TraceVerbose(StringHelper.FormatCurrentUICulture(SwmmResources.ConnectingToServer, url));
            // The progress value is fixed at 10, so the observed and forecast calls report the
            // same step.
            context.Progress.ReportProgress(10, StringHelper.FormatCurrentUICulture(SwmmResources.ConnectingToServer, url));

            // Création de la requête
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            request.ContentType = "application/json; charset=utf-8";
            request.Method = "GET";
            // Checked before the blocking GetResponse call; a non-success HTTP status raises a
            // WebException that is not caught here.
            context.CancellationToken.ThrowIfCancellationRequested();

            // Récupération des datas via webrequest
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream))
            {
                //En cas d'annulation => on sort sans continuer d'analyser
                context.CancellationToken.ThrowIfCancellationRequested();
                TraceSource.TraceVerbose(SwmmResources.ConnectedToServer);

                // Désérialisation de la réponse
                string content = reader.ReadToEnd();
                // A JSON "null" body makes this null and the foreach below throw.
                CatchmentPollution[] serialiseDatas = this.DeserializePollutionResponse(content);

                //Pour chaque data données dans le résultats => on créé un objet PollutionSample et on alimente les samples
                foreach (CatchmentPollution catchment in serialiseDatas)
                {
                    // Vérifie que l'on n'a pas annulé l'action avant de continuer le traitement
                    context.CancellationToken.ThrowIfCancellationRequested();

                    //Sample utilisé pour stocker les données
                    PollutionSample sample = new PollutionSample(catchment.Name, forecastTime.RoundToSeconds());
                    
                    //C'est du forecast
                    sample.IsForecast = true;
                    // Catchments without points are dropped. Unlike the observed path, the sample
                    // object is created before this check.
                    if (catchment.Data.Count > 0)
                    {
                        //Pour chaque données, on ajoute un point
                        foreach (PollutionData data in catchment.Data)
                        {
                            // Vérifie que l'on n'a pas annulé l'action avant de continuer le traitement
                            context.CancellationToken.ThrowIfCancellationRequested();

                            // Times are normalized to UTC and rounded to whole seconds, for
                            // example 10:00:00.6 local time becomes the matching UTC second.
                            DateTime dataObsTime = data.Time.ToUniversalTime().RoundToSeconds();
                            // A validity of exactly 0 sets the flag passed to CreateRaw; any other
                            // code does not.
                            bool isValid = data.Validity == 0;
                            var datasample = InfluxDataSampleHelper.CreateRaw(dataObsTime, data.Value, isValid);
                            sample.Samples.Add(datasample);
                        }
                        // Each forecast sample is stamped with the request time as its
                        // ForecastTime.
                        result.Add(sample);
                    }
                }
            }

            return result.ToArray();
        }




        /// <summary>
        /// Récupère les données réelles de l'API
        /// </summary>
        /// <param name="context">Contexte de la tache en cours</param>
        /// <param name="startTime">Date de début</param>
        /// <param name="endTime">Date de fin</param>
        /// <returns>Un tableau de PollutionSample[] avec les données de pollution pour les catchments définis</returns>
        internal PollutionSample[] GetObservedData(IInfluxTaskExecutionContext context, DateTime startTime, DateTime endTime)
        {
            //Définie les données de sorties
            List<PollutionSample> result = new List<PollutionSample>();

            //Si on a pas d'URL, on reste convient qu'il n'y a pas de donnée mais pas bloquant
            if (String.IsNullOrWhiteSpace(this.BaseUrl))
            {
                return result.ToArray();
            }
            //Récupère l'URL finale
            String url = BuildFullUrl(startTime, endTime);

            // Connexion au serveur
            TraceSource.TraceVerbose(StringHelper.FormatCurrentUICulture(SwmmResources.ConnectingToServer, url));
            // Same progress step as the forecast request.
            context.Progress.ReportProgress(10, StringHelper.FormatCurrentUICulture(SwmmResources.ConnectingToServer, url));

            // Création de la requête
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            request.ContentType = "application/json; charset=utf-8";
            request.Method = "GET";
            context.CancellationToken.ThrowIfCancellationRequested();

            // Récupération des datas via webrequest
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream))
            {
                //En cas d'annulation => on sort sans continuer d'analyser
                context.CancellationToken.ThrowIfCancellationRequested();
                TraceSource.TraceVerbose(SwmmResources.ConnectedToServer);

                // Désérialisation de la réponse
                string content = reader.ReadToEnd();
                CatchmentPollution[] serialiseDatas = this.DeserializePollutionResponse(content);

                //Pour chaque data données dans le résultats => on créé un objet PollutionSample et on alimente les samples
                foreach (CatchmentPollution catchment in serialiseDatas)
                {
                    // Vérifie que l'on n'a pas annulé l'action avant de continuer le traitement
                    context.CancellationToken.ThrowIfCancellationRequested();

                    // Catchments with an empty series are skipped entirely.
                    if (catchment.Data.Count > 0)
                    {
                        //Sample utilisé pour stocker les données
                        PollutionSample sample = new PollutionSample(catchment.Name,DateTimeHelper.UtcMaxValueInSeconds);

                        //Pour chaque données, on ajoute un point
                        foreach (PollutionData data in catchment.Data)
                        {
                            // Vérifie que l'on n'a pas annulé l'action avant de continuer le traitement
                            context.CancellationToken.ThrowIfCancellationRequested();

                            // UTC conversion and rounding to whole seconds match the forecast
                            // path.
                            DateTime dataObsTime = data.Time.ToUniversalTime().RoundToSeconds();
                            bool isValid = data.Validity == 0;

                            var datasample = InfluxDataSampleHelper.CreateRaw(dataObsTime, data.Value, isValid);

                            sample.Samples.Add(datasample);
                        }
                        result.Add(sample);
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Crée l'url finale pour la requete API en fonction de la current => l'URL de base + la date en paramètre
        /// </summary>
        /// <param name="startTime">Date de début</param>
        /// <param name="endTime">Date de fin</param>
        /// <returns>L'url</returns>
        internal string BuildFullUrl(DateTime startTime, DateTime endTime)
        {
            // Initialise path
            string path = "?startTime={0:yyyy-MM-ddTHH:mm:ssZ}&endTime={1:yyyy-MM-ddTHH:mm:ssZ}";

            // The invariant culture keeps the digits and separators stable. The times are
            // formatted as given, without UTC conversion, even though a literal Z is appended.
            // Example: 2020-01-02T03:04:05Z.
            path = StringHelper.FormatInvariantCulture(path, startTime, endTime);

            // Retourne la concaténation des deux chaînes
            return BaseUrl + path;
        }

        /// <summary>
        /// Crée l'url finale pour la requete API en fonction de la current => l'URL de base + la date en paramètre
        /// </summary>
        /// <param name="startTime">Date de début</param>
        /// <returns>L'url</returns>
        internal string BuildFullForecastUrl(DateTime startTime)
        {
            // Initialise path
            string path = "?startTime={0:yyyy-MM-ddTHH:mm:ssZ}&duration={1}";
            
            // Duration is sent in seconds, so 6 hours becomes duration=21600; fractional seconds
            // would print with decimals.
            path = StringHelper.FormatInvariantCulture(path, startTime, this.ForecastDuration.TotalSeconds);

            // Retourne la concaténation des deux chaînes
            return ForecastUrl + path;
        }
        

        /// <summary>
        /// Extrait les données retournées par l'API depuis la réponse
        /// </summary>
        /// <param name="content">Le contenu de la réponse</param>
        /// <returns>Un tableau d'objets CatchmentPollution</returns>
        internal CatchmentPollution[] DeserializePollutionResponse(string content)
        {
            // The response must be a top-level JSON array of catchments. Field names come from the
            // DataMember names.
            return JsonConvert.DeserializeObject<CatchmentPollution[]>(content);
        }
    }
}
