namespace FendaVia.Influx.Swmm.Output
{
    public class ResultSubcatchment : IResultElement
    {
        public ResultSubcatchment(string name)
        {
            this.Name = name;
            this.RunoffFlow = new List<ResultSample>();
            this.RainfallRate = new List<ResultSample>();
            this.Pollutants = new List<ResultPollutant>();
        }

        public string Name { get; set; }

        public List<ResultSample> RunoffFlow { get; set; }

        public List<ResultSample> RainfallRate { get; set; }

        public List<ResultPollutant> Pollutants { get; set; }

        /// <summary>
        /// Accepts dates within the window widened by (end - start) on each side. Pollutant samples
        /// are not checked.
        /// </summary>
        public void CheckIntegrity(DateTime start, DateTime end)
        {
            //As dates sent to the output reader using cache can have variable starting points,
            //we can't have the exact expected dates in the collections so we add a time margin!
            var allowedMargin = end - start;

            bool isInvalidRunoffFlowDates = this.RunoffFlow.Any(e => e.Date > end.Add(allowedMargin) || e.Date < start.Add(-allowedMargin));
            bool isInvalidRainfallRateDates = this.RainfallRate.Any(e => e.Date > end.Add(allowedMargin) || e.Date < start.Add(-allowedMargin));

            bool isInvalidResult = isInvalidRainfallRateDates || isInvalidRunoffFlowDates;

            if (isInvalidResult)
            {
                throw new NotSupportedException(SwmmResources.InvalidResultDates);
            }
        }
    }
}
