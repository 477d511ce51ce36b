/*
 * Parses an inflow line into typed fields and writes them back in the same order. The first five
 * properties are required. The sixth and seventh hold an optional baseline: a number, a pattern
 * name, or both.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;
    using System.Globalization;

    public class Inflow : SwmmObject
    {
        public Inflow()
        {

        }

        public Inflow(ProjectLine line)
            : this()
        {
            this.NodeName = line.Name;
            this.Parameter = line.Properties[0];
            this.TimeserieName = line.Properties[1];
            this.ParamType = line.Properties[2];
            this.UnitFactor = SwmmParser.ParseDouble(line.Properties[3], ProjectResources.FormatErrorOnDoubleParse);
            this.ScaleFactor = SwmmParser.ParseDouble(line.Properties[4], ProjectResources.FormatErrorOnDoubleParse);

            double? value = null;
            var pattern = String.Empty;
            // A sixth value is the baseline when it parses as a double and is otherwise taken as a
            // pattern name; e.g. "2.5" gives BaselineValue 2.5, while "PAT1" gives BaselinePattern
            // PAT1.
            if (line.Properties.Count >= 6)
            {
                if (!SwmmParser.IsDouble(line.Properties[5]))
                {
                    pattern = line.Properties[5];
                }
                else
                {
                    value = SwmmParser.ParseDouble(line.Properties[5], ProjectResources.FormatErrorOnDoubleParse);
                }
            }

            // A seventh value is always the pattern, overriding a non-numeric sixth value.
            if (line.Properties.Count >= 7)
            {
                pattern = line.Properties[6];
            }
            this.BaselineValue = value;
            this.BaselinePattern = pattern;
        }

        public string Parameter { get; set; }

        public string TimeserieName { get; set; }

        public string ParamType { get; set; }

        public double UnitFactor { get; set; }

        public double ScaleFactor { get; set; }

        public double? BaselineValue { get; set; }

        public string BaselinePattern { get; set; }

        public string NodeName { get; set; }

        public override string ToString()
        {
            // A missing baseline value is written as an empty string. After parsing, an absent
            // pattern is String.Empty rather than null.
            return SwmmParser.FormatParameters(this.NodeName, this.Parameter, this.TimeserieName, this.ParamType, this.UnitFactor.ToString(CultureInfo.InvariantCulture),
                this.ScaleFactor.ToString(CultureInfo.InvariantCulture), this.BaselineValue.HasValue ? this.BaselineValue.Value.ToString(CultureInfo.InvariantCulture) : string.Empty, this.BaselinePattern);
        }

    }
}
