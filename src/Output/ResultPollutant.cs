/*
 * Holds one pollutant's name and its dated samples; the sample list starts out empty.
 */
namespace FendaVia.Influx.Swmm.Output
{
    public class ResultPollutant
    {
        public ResultPollutant(string name)
        {
            this.Name = name;
            this.Samples = new List<ResultSample>();
        }

        public string Name { get; set; }

        public List<ResultSample> Samples { get; set; }
    }
}
