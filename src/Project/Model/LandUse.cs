/*
 * Maps a land-use line to its name and three doubles read from properties 0 to 2, and writes them
 * back in the same order with invariant-culture formatting. A line with fewer than three
 * properties makes the constructor fail on indexing.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using System.Globalization;

    public class LandUse : SwmmObject
    {
        public LandUse()
        {

        }

        public LandUse(ProjectLine line)
            : this()
        {
            this.Name = line.Name;
            this.SweepingInterval = SwmmParser.ParseDouble(line.Properties[0]);
            this.FractionAvailable = SwmmParser.ParseDouble(line.Properties[1]);
            this.LastSwept = SwmmParser.ParseDouble(line.Properties[2]);
        }

        public string Name { get; set; }

        public double SweepingInterval { get; set; }

        public double FractionAvailable { get; set; }

        public double LastSwept { get; set; }

        public override string ToString()
        {
            return SwmmParser.FormatParameters(this.Name, this.SweepingInterval.ToString(CultureInfo.InvariantCulture),
                this.FractionAvailable.ToString(CultureInfo.InvariantCulture), this.LastSwept.ToString(CultureInfo.InvariantCulture));
        }
    }
}
