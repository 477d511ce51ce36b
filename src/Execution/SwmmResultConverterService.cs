/*
 * Turns SWMM run output into hydraulic model element results, choosing for each requested result
 * type which SWMM element kind and property feeds it. ConvertRunResult picks one of two mappings
 * by the query's routing flag; both walk the requested elements and append results to one list in
 * query order. Scalar properties go through the generic lookup helper, and pollutant
 * concentrations go through a helper that skips ids already holding that pollutant. Both end in
 * the sample converter, which copies dates and optionally offsets values.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Model;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Model.Hydraulic.Execution;
using FendaVia.Influx.Swmm.Output;
using FendaVia.Influx.TimeSeries;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Swmm.Execution
{
    public class SwmmResultConverterService : ISwmmResultConverterService
    {
        public IList<HydraulicModelElementResults> ConvertRunResult(SwmmReadResultQuery query, SwmmRunResultElements swmmResults)
        {
            // With routing ignored, only inflow hydrographs and rain are produced, both from
            // subcatchments; every other requested type gives no results.
            if (query.IgnoreHydraulicRouting)
            {
                return ConvertRunResultWithoutHydraulicRouting(query.Elements, swmmResults);
            }
            return ConvertRunResultWithHydraulicRouting(query.Elements, swmmResults);
        }

        private IList<HydraulicModelElementResults> ConvertRunResultWithoutHydraulicRouting(IList<HydraulicReadResultElement> elements, SwmmRunResultElements swmmResults)
        {
            var response = new List<HydraulicModelElementResults>();

            foreach (var element in elements)
            {
                switch (element.Type)
                {
                    // Inflow here comes only from subcatchment runoff, not from link flows.
                    case HydraulicModelResultType.InflowHydrograph:
                        response.AddRange(GetElementResultsFromSwmmElements<ResultSubcatchment>(element.Catchments, swmmResults,
                            swmmElement => swmmElement.RunoffFlow,
                            HydraulicModelResultType.InflowHydrograph));
                        break;
                    case HydraulicModelResultType.Rain:
                        response.AddRange(GetElementResultsFromSwmmElements<ResultSubcatchment>(element.Catchments, swmmResults,
                            swmmElement => swmmElement.RainfallRate,
                            HydraulicModelResultType.Rain));
                        break;
                }
            }

            return response;
        }

        /// <summary>
        /// Maps each requested type to one or more SWMM element kinds; for types fed by several
        /// kinds, the results of each kind are appended in turn, so one query entry can yield
        /// results from links and from nodes or catchments.
        /// </summary>
        private IList<HydraulicModelElementResults> ConvertRunResultWithHydraulicRouting(IList<HydraulicReadResultElement> elements, SwmmRunResultElements swmmResults)
        {
            var response = new List<HydraulicModelElementResults>();

            foreach (var element in elements)
            {
                switch (element.Type)
                {
                    case HydraulicModelResultType.InflowHydrograph:
                        response.AddRange(GetElementResultsFromSwmmElements<ResultLink>(element.Links, swmmResults,
                            swmmElement => swmmElement.Flows,
                            HydraulicModelResultType.InflowHydrograph));
                        response.AddRange(GetElementResultsFromSwmmElements<ResultSubcatchment>(element.Catchments, swmmResults,
                            swmmElement => swmmElement.RunoffFlow,
                            HydraulicModelResultType.InflowHydrograph));
                        break;
                    // Volume comes from link volumes followed by node stored water volumes, under
                    // the same result type.
                    case HydraulicModelResultType.GroundwaterVolume:
                        response.AddRange(GetElementResultsFromSwmmElements<ResultLink>(element.Links, swmmResults,
                            swmmElement => swmmElement.Volumes,
                            HydraulicModelResultType.GroundwaterVolume));
                        response.AddRange(GetElementResultsFromSwmmElements<ResultNode>(element.Nodes, swmmResults,
                            swmmElement => swmmElement.StoredWaterVolume,
                            HydraulicModelResultType.GroundwaterVolume));
                        break;
                    // Only nodes give water depth; the helper shifts these values by each node's
                    // invert elevation.
                    case HydraulicModelResultType.GroundwaterWaterDepth:
                        response.AddRange(GetElementResultsFromSwmmElements<ResultNode>(element.Nodes, swmmResults,
                            swmmElement => swmmElement.WaterDepth,
                            HydraulicModelResultType.GroundwaterWaterDepth));
                        break;
                    case HydraulicModelResultType.Rain:
                        response.AddRange(GetElementResultsFromSwmmElements<ResultSubcatchment>(element.Catchments, swmmResults,
                            swmmElement => swmmElement.RainfallRate,
                            HydraulicModelResultType.Rain));
                        break;
                    case HydraulicModelResultType.FlowSpeed:
                        response.AddRange(GetElementResultsFromSwmmElements<ResultLink>(element.Links, swmmResults,
                            swmmElement => swmmElement.Speeds,
                            HydraulicModelResultType.FlowSpeed));
                        break;
                    case HydraulicModelResultType.FlowCapacity:
                        response.AddRange(GetElementResultsFromSwmmElements<ResultLink>(element.Links, swmmResults,
                            swmmElement => swmmElement.Capacities,
                            HydraulicModelResultType.FlowCapacity));
                        break;
                    // Links, then nodes, then catchments are searched; because an id already
                    // holding this pollutant is skipped, an id listed in more than one of them
                    // keeps the first match, and a pollutant requested twice is not duplicated.
                    case HydraulicModelResultType.PollutantConcentration:
                        AddPollutantFromElementsIfNotExists(response, element.Links, swmmResults, element.PollutantName);
                        AddPollutantFromElementsIfNotExists(response, element.Nodes, swmmResults, element.PollutantName);
                        AddPollutantFromElementsIfNotExists(response, element.Catchments, swmmResults, element.PollutantName);
                        break;
                }
            }
            return response;
        }

        /// <summary>
        /// Looks up each network element's SWMM result by id and casts it to the element kind T
        /// that the property selector expects; elements with no result, or whose selected samples
        /// are null or empty, produce nothing, so the returned list may be shorter than the input.
        /// </summary>
        private IList<HydraulicModelElementResults> GetElementResultsFromSwmmElements<T>(IEnumerable<NetworkElement> networkElements, SwmmRunResultElements swmmElements, Func<T, IEnumerable<ResultSample>> swmmProperty, HydraulicModelResultType resultType)
        {
            var response = new List<HydraulicModelElementResults>();
            foreach (var networkElement in networkElements)
            {
                var swmmElement = (T)(object)swmmElements.Get(networkElement.Id);
                if (swmmElement is not null)
                {
                    var swmmResults = swmmProperty(swmmElement);
                    if (swmmResults != null && swmmResults.Any())
                    {
                        var hydraulicModelElementResults = new HydraulicModelElementResults(networkElement.Id, resultType);
                        if (resultType == HydraulicModelResultType.GroundwaterWaterDepth)
                        {
                            // Water depth becomes an elevation by adding the InvertElevation
                            // extended property, or 0 when it is absent; for example, a depth of
                            // 1.2 at an invert of 45.0 gives 46.2.
                            var invertElevation = networkElement.ExtendedProperties.GetDouble("InvertElevation").GetValueOrDefault();
                            hydraulicModelElementResults.Values.AddRange(ConvertResultSamples(swmmResults, invertElevation));
                        }
                        else
                        {
                            hydraulicModelElementResults.Values.AddRange(ConvertResultSamples(swmmResults));
                        }
                        response.Add(hydraulicModelElementResults);
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Appends to the shared result list in place rather than returning a new one, which lets
        /// the duplicate check see results added earlier in the same conversion, including those
        /// from previous query entries.
        /// </summary>
        private void AddPollutantFromElementsIfNotExists(List<HydraulicModelElementResults> hydraulicModelElementResults, IEnumerable<NetworkElement> networkElements, SwmmRunResultElements swmmElements, string pollutantName)
        {
            foreach (var element in networkElements)
            {
                // Duplicates are judged by pollutant name and external id together, so the same
                // element may carry several pollutants.
                if (!hydraulicModelElementResults.Any(e => e.PollutantName == pollutantName && e.ExternalId == element.Id))
                {
                    var swmmElement = swmmElements.Get(element.Id);
                    // Elements without any pollutant series are skipped before searching by name;
                    // a name with no match or with no samples also adds nothing.
                    if (swmmElement != null && swmmElement.Pollutants.Count > 0)
                    {
                        var swmmPollutant = swmmElement.Pollutants.Find(p => p.Name == pollutantName);
                        if (swmmPollutant != null && swmmPollutant.Samples.Count > 0)
                        {
                            var hydraulicModelElementResult = new HydraulicModelElementResults(element.Id, HydraulicModelResultType.PollutantConcentration);
                            hydraulicModelElementResult.Values.AddRange(ConvertResultSamples(swmmPollutant.Samples));
                            hydraulicModelElementResult.PollutantName = pollutantName;
                            hydraulicModelElementResults.Add(hydraulicModelElementResult);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fresh list of time values from the samples, keeping each date and adding the
        /// offset to each value; the default offset of 0 leaves values as read.
        /// </summary>
        private IEnumerable<TimeValue<double>> ConvertResultSamples(IEnumerable<ResultSample> resultSamples, double invertElevation = 0)
        {
            var result = new List<TimeValue<double>>();

            foreach (var resultSample in resultSamples)
            {
                result.Add(TimeValue<double>.Create(resultSample.Date, resultSample.Value + invertElevation));
            }

            return result;
        }
    }
}
