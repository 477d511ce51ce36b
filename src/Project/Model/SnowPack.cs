/*
 * Parses a snow-pack line into a surface name and a list of doubles of any length, taken from
 * every property after the first, and writes them back after the name.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using System.Collections.Generic;
    using System.Linq;

    public class SnowPack : SwmmObject
    {
        public SnowPack()
        {
            this.Parameters = new List<double>();
        }

        public SnowPack(ProjectLine line)
            : this()
        {
            this.Name = line.Name;
            this.NameId = line.Name;
            this.Surface = line.Properties[0];
            // Each remaining property must parse as a double; an empty tail gives an empty list.
            this.Parameters = line.Properties.Skip(1).Select(e => SwmmParser.ParseDouble(e)).ToList();
        }

        public string Name { get; set; }

        public string Surface { get; set; }

        public List<double> Parameters { get; set; }

        public override string ToString()
        {
            return SwmmParser.FormatParameters(this.NameId, this.Surface, SwmmParser.FormatDoubleArray(this.Parameters.ToArray()));
        }
    }
}
