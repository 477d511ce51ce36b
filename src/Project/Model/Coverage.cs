/*
 * Maps one coverage line, by position, to a subcatchment, a land use and a percentage, and writes
 * the same three values back with the percentage in invariant culture (e.g. 12.5 stays "12.5").
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using System.Globalization;

    public class Coverage : SwmmObject
    {
        public Coverage()
        {

        }

        public Coverage(ProjectLine line)
            : this()
        {
            this.Subcatchment = line.Properties[0];
            this.LandUse = line.Properties[1];
            this.Percent = SwmmParser.ParseDouble(line.Properties[2]);
        }

        public string Subcatchment { get; set; }

        public string LandUse { get; set; }

        public double Percent { get; set; }

        public override string ToString()
        {
            return SwmmParser.FormatParameters(this.Subcatchment, this.LandUse, this.Percent.ToString(CultureInfo.InvariantCulture));
        }
    }
}
