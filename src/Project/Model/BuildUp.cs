/*
 * Reads one build-up line by position into typed fields and writes them back in the same order, so
 * a parsed line round-trips through ToString. Doubles are written with the invariant culture, so
 * the decimal point does not depend on the machine's locale.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using System.Globalization;

    public class BuildUp : SwmmObject
    {
        public BuildUp()
        {

        }

        /// <summary>
        /// Needs at least seven properties. Index 0 is the land use, not the line name. Coeff3 and
        /// Normalizer are kept as text.
        /// </summary>
        public BuildUp(ProjectLine line)
            : this()
        {
            this.LandUse = line.Properties[0];
            this.Pollutant = line.Properties[1];
            this.Function = line.Properties[2];
            this.MaxBuildUp = SwmmParser.ParseDouble(line.Properties[3]);
            this.Coeff2 = SwmmParser.ParseDouble(line.Properties[4]);
            this.Coeff3 = line.Properties[5];
            this.Normalizer = line.Properties[6];
        }

        public string LandUse { get; set; }

        public string Pollutant { get; set; }

        public string Function { get; set; }

        public double MaxBuildUp { get; set; }

        public double Coeff2 { get; set; }

        public string Coeff3 { get; set; }

        public string Normalizer { get; set; }

        public override string ToString()
        {
            return SwmmParser.FormatParameters(this.LandUse, this.Pollutant, this.Function, this.MaxBuildUp.ToString(CultureInfo.InvariantCulture),
                this.Coeff2.ToString(CultureInfo.InvariantCulture), this.Coeff3, this.Normalizer);
        }
    }
}
