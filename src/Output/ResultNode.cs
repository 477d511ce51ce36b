namespace FendaVia.Influx.Swmm.Output
{
    /// <summary>
    /// Per-node results. The list of pollutants starts empty and is filled by the caller.
    /// </summary>
    internal class ResultNode : IResultElement
    {
        public ResultNode(string name)
        {
            this.Name = name;
            this.WaterDepth = new List<ResultSample>();
            this.StoredWaterVolume = new List<ResultSample>();
            this.Pollutants = new List<ResultPollutant>();
        }

        public string Name { get; set; }

        public List<ResultSample> StoredWaterVolume { get; set; }

        public List<ResultSample> WaterDepth { get; set; }

        public List<ResultPollutant> Pollutants { get; set; }

        /// <summary>
        /// Same window as for links: the range is widened by (end - start) on both sides. Only
        /// depth and stored volume are checked; pollutants are not.
        /// </summary>
        public void CheckIntegrity(DateTime start, DateTime end)
        {
            //As dates sent to the output reader using cache can have variable starting points,
            //we can't have the exact expected dates in the collections so we add a time margin!
            var allowedMargin = end - start;

            bool isInvalidWaterDepthDates = this.WaterDepth.Any(e => e.Date > end.Add(allowedMargin) || e.Date < start.Add(-allowedMargin));
            bool isInvalidStoredWaterVolumeDates = this.StoredWaterVolume.Any(e => e.Date > end.Add(allowedMargin) || e.Date < start.Add(-allowedMargin));

            bool isInvalidResult = isInvalidWaterDepthDates || isInvalidStoredWaterVolumeDates;

            if (isInvalidResult)
            {
                throw new NotSupportedException(SwmmResources.InvalidResultDates);
            }
        }
    }
}
