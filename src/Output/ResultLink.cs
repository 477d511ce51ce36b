namespace FendaVia.Influx.Swmm.Output
{
    internal class ResultLink : IResultElement
    {
        public ResultLink(string name)
        {
            this.Name = name;
            this.Flows = new List<ResultSample>();
            this.Speeds = new List<ResultSample>();
            this.Volumes = new List<ResultSample>();
            this.Capacities = new List<ResultSample>();
            this.Pollutants = new List<ResultPollutant>();
        }

        public string Name { get; set; }

        /// <summary>
        /// Main water flow in the link.
        /// For conduits, flow is the average value over the reporting time step.
        /// For pumps/orifices/weirs it is the value at the end of the time step.
        /// </summary>
        public List<ResultSample> Flows { get; set; }

        /// <summary>
        /// Water speed in a conduit.
        /// </summary>
        public List<ResultSample> Speeds { get; set; }

        /// <summary>
        /// Water depth in a conduit.
        /// </summary>
        public List<ResultSample> Volumes { get; set; }

        /// <summary>
        /// Conduit filling ratio (area/max. area).
        /// </summary>
        public List<ResultSample> Capacities { get; set; }

        /// <summary>
        /// List of pollutants results.
        /// </summary>
        public List<ResultPollutant> Pollutants { get; set; }

        /// <summary>
        /// The margin equals the window length, so dates are accepted from start - (end - start) to
        /// end + (end - start). Example: for a 6 h window, 6 h on each side. Pollutant sample dates
        /// are not checked.
        /// </summary>
        public void CheckIntegrity(DateTime start, DateTime end)
        {
            //As dates sent to the output reader using cache can have variable starting points,
            //we can't have the exact expected dates in the collections so we add a time margin!
            var allowedMargin = end - start;

            bool isInvalidSpeedsDates = this.Speeds.Any(e => e.Date > end.Add(allowedMargin) || e.Date < start.Add(-allowedMargin));
            bool isInvalidFlowsDates = this.Flows.Any(e => e.Date > end.Add(allowedMargin) || e.Date < start.Add(-allowedMargin));
            bool isInvalidVolumesDates = this.Volumes.Any(e => e.Date > end.Add(allowedMargin) || e.Date < start.Add(-allowedMargin));
            bool isInvalidCapacitiesDates = this.Capacities.Any(e => e.Date > end.Add(allowedMargin) || e.Date < start.Add(-allowedMargin));

            bool isInvalidResult = isInvalidSpeedsDates || isInvalidFlowsDates || isInvalidVolumesDates || isInvalidCapacitiesDates;

            if (isInvalidResult)
            {
                // Out-of-range dates in any checked series fail the whole element.
                throw new NotSupportedException(SwmmResources.InvalidResultDates);
            }
        }
    }
}
