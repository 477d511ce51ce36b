/*
 * Parses a pollutant line of ten positional properties into typed fields and writes them back in
 * the same order after the name, so a parsed line round-trips. Any failure during parsing, whether
 * a missing property or a bad number or flag, surfaces as a NotSupportedException that quotes the
 * original line.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;
    using System.Globalization;
    using FendaVia.Em2s;

    public class Pollutant : SwmmObject
    {
        public Pollutant()
        {

        }

        public Pollutant(ProjectLine line)
            : this()
        {
            // The catch replaces every exception, including an index error from a short line, and
            // does not attach the original as inner exception.
            try
            {
                // NameId comes from the line name. Properties are indexed from the first value
                // after it: 1 to 4 are doubles, 5 a flag, 6 a name, and 7 to 9 doubles.
                this.NameId = line.Name;
                this.Units = line.Properties[0];
                this.RainConcentration = SwmmParser.ParseDouble(line.Properties[1], ProjectResources.FormatErrorOnDoubleParse);
                this.GroundWaterConcentration = SwmmParser.ParseDouble(line.Properties[2], ProjectResources.FormatErrorOnDoubleParse);
                this.InfiltrationInflowConcentration = SwmmParser.ParseDouble(line.Properties[3], ProjectResources.FormatErrorOnDoubleParse);
                this.DecayCoefficient = SwmmParser.ParseDouble(line.Properties[4], ProjectResources.FormatErrorOnDoubleParse);
                this.SnowOnly = SwmmParser.ParseBool(line.Properties[5], ProjectResources.FormatErrorOnDoubleParse);
                this.CoPollutant = line.Properties[6];
                this.CoFraction = SwmmParser.ParseDouble(line.Properties[7], ProjectResources.FormatErrorOnDoubleParse);
                this.DryWeatherSanitaryFlowConcentration = SwmmParser.ParseDouble(line.Properties[8], ProjectResources.FormatErrorOnDoubleParse);
                this.InitialConcentration = SwmmParser.ParseDouble(line.Properties[9], ProjectResources.FormatErrorOnDoubleParse);
            }
            catch (Exception)
            {
                throw new NotSupportedException(StringHelper.FormatInvariantCulture(ProjectResources.ImpossibleParse, line.OriginalContent));
            }
        }

        public string Units { get; set; }

        public double RainConcentration { get; set; }

        public double GroundWaterConcentration { get; set; }

        public double InfiltrationInflowConcentration { get; set; }

        public double DryWeatherSanitaryFlowConcentration { get; set; }

        public double InitialConcentration { get; set; }

        public double DecayCoefficient { get; set; }

        public bool SnowOnly { get; set; }

        public string CoPollutant { get; set; }

        public double CoFraction { get; set; }

        public override string ToString()
        {
            // SnowOnly is written as YES or NO, and a blank or null co-pollutant is written as the
            // placeholder "*".
            var snowOnly = this.SnowOnly ? "YES" : "NO";
            var coPollutant = "*";
            if (!string.IsNullOrWhiteSpace(this.CoPollutant))
            {
                coPollutant = this.CoPollutant;
            }

            return SwmmParser.FormatParameters(this.NameId, this.Units, this.RainConcentration.ToString(CultureInfo.InvariantCulture),
                this.GroundWaterConcentration.ToString(CultureInfo.InvariantCulture), this.InfiltrationInflowConcentration.ToString(CultureInfo.InvariantCulture),
                this.DecayCoefficient.ToString(CultureInfo.InvariantCulture), snowOnly, coPollutant, this.CoFraction.ToString(CultureInfo.InvariantCulture),
                this.DryWeatherSanitaryFlowConcentration.ToString(CultureInfo.InvariantCulture), this.InitialConcentration.ToString(CultureInfo.InvariantCulture));
        }
    }
}
