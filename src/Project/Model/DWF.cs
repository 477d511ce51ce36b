namespace FendaVia.Influx.Swmm.Project.Model
{
    using System.Linq;

    /// <summary>
    /// A dry weather flow line: Node Constituent Baseline [Pat1 Pat2 Pat3 Pat4]. Pattern names are
    /// written quoted, so an empty name is written as "".
    /// </summary>
    public class DWF
    {
        public DWF()
        {
            this.PatternNames = new string[0];
        }

        public DWF(ProjectLine line)
            : this()
        {
            this.NodeName = line.Name;
            this.PType = line.Properties[0];
            this.AverageValue = SwmmParser.ParseDouble(line.Properties[1], ProjectResources.FormatErrorOnDoubleParse);
            this.PatternNames = line.Properties.Skip(2).Select(p => p.Trim('"')).ToArray();
        }

        public string NodeName { get; set; }

        /// <summary>
        /// FLOW, or the name of the pollutant.
        /// </summary>
        public string PType { get; set; }

        /// <summary>
        /// Baseline value.
        /// </summary>
        public double AverageValue { get; set; }

        /// <summary>
        /// Time patterns applied to the baseline; SWMM reads up to four.
        /// </summary>
        public string[] PatternNames { get; set; }

        public override string ToString()
        {
            return SwmmParser.FormatParameters(this.NodeName, this.PType, this.AverageValue, SwmmParser.FormatStringArray(this.PatternNames));
        }
    }
}
