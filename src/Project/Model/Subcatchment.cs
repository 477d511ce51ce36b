/*
 * Parses a subcatchment line into its rain gauge, outlet, five doubles and an optional snow-pack
 * name, and writes them back in the same order. Most setters are internal, so outside the assembly
 * only RainGage among these can be changed.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using System.Globalization;

    public class Subcatchment : SwmmObject
    {
        public Subcatchment()
        {

        }

        public Subcatchment(ProjectLine line)
            : this()
        {
            this.NameId = line.Name;
            this.RainGage = line.Properties[0];
            this.OutId = line.Properties[1];
            // Properties 2 to 6 must parse as doubles. A short line fails on indexing before any
            // later value is read.
            this.Area = SwmmParser.ParseDouble(line.Properties[2], ProjectResources.FormatErrorOnDoubleParse);
            this.PercentImperviousness = SwmmParser.ParseDouble(line.Properties[3], ProjectResources.FormatErrorOnDoubleParse);
            this.Width = SwmmParser.ParseDouble(line.Properties[4], ProjectResources.FormatErrorOnDoubleParse);
            this.Slope = SwmmParser.ParseDouble(line.Properties[5], ProjectResources.FormatErrorOnDoubleParse);
            this.Clength = SwmmParser.ParseDouble(line.Properties[6], ProjectResources.FormatErrorOnDoubleParse);
            // The eighth value is optional. Without it Spack stays null; when it is present but
            // blank, Spack becomes an empty string.
            if (line.Properties.Count > 7)
            {
                this.Spack = !string.IsNullOrWhiteSpace(line.Properties[7]) ? line.Properties[7] : string.Empty;
            }
        }

        public string RainGage { get; set; }

        public string OutId { get; internal set; }

        public double Area { get; internal set; }

        public double PercentImperviousness { get; internal set; }

        public double Width { get; internal set; }

        public double Slope { get; internal set; }

        public double Clength { get; internal set; }

        public string Spack { get; internal set; }

        public override string ToString()
        {
            // Spack is passed as is, so it may be null for a line that had only seven values.
            return SwmmParser.FormatParameters(this.NameId, this.RainGage, this.OutId, this.Area.ToString(CultureInfo.InvariantCulture),
                this.PercentImperviousness.ToString(CultureInfo.InvariantCulture), this.Width.ToString(CultureInfo.InvariantCulture),
                this.Slope.ToString(CultureInfo.InvariantCulture), this.Clength.ToString(CultureInfo.InvariantCulture), this.Spack);
        }
    }
}
