/*
 * Pairs a timestamp with one numeric result value; both can still be changed after construction.
 */
namespace FendaVia.Influx.Swmm.Output
{
    public class ResultSample
    {
        public ResultSample(DateTime date, double value)
        {
            this.Date = date;
            this.Value = value;
        }

        public double Value { get; set; }

        public DateTime Date { get; set; }
    }
}
