/*
 * Holds a node name and a time-series name and writes them back as one line through
 * SwmmParser.FormatParameters.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    public class Aerator : SwmmObject
    {
        public Aerator()
        {

        }

        public string NodeName { get; set; }

        public string TimeSeries { get; set; }

        public override string ToString()
        {
            return SwmmParser.FormatParameters(this.NodeName, this.TimeSeries);
        }
    }
}
