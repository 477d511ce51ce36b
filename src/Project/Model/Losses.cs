/*
 * Parses a link-loss line into three doubles and a flap-gate flag and writes them back in the same
 * order. All properties have private setters, so only the constructor fills them.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;
    using System.Globalization;

    public class Losses
    {
        public Losses()
        {

        }

        public Losses(ProjectLine line)
            : this()
        {
            this.LinkName = line.Name;
            this.InletLoss = SwmmParser.ParseDouble(line.Properties[0], ProjectResources.ValueIsNotDouble);
            this.OutletLoss = SwmmParser.ParseDouble(line.Properties[1], ProjectResources.ValueIsNotDouble);
            this.Average = SwmmParser.ParseDouble(line.Properties[2], ProjectResources.ValueIsNotDouble);

            // Accepts YES or NO in any letter case. Any other token, including an empty one,
            // throws NotSupportedException quoting the whole original line.
            var flapGate = line.Properties[3];
            if (flapGate.Equals("YES", StringComparison.InvariantCultureIgnoreCase))
            {
                this.Flapgate = true;
            }
            else if (flapGate.Equals("NO", StringComparison.InvariantCultureIgnoreCase))
            {
                this.Flapgate = false;
            }
            else
            {
                throw new NotSupportedException(string.Format("line '{0}' is not supported for loss", line.OriginalContent));
            }
        }

        public string LinkName { get; private set; }

        public double InletLoss { get; private set; }

        public double OutletLoss { get; private set; }

        public double Average { get; private set; }

        public bool Flapgate { get; private set; }

        public override string ToString()
        {
            // The flag is written in upper case whatever case was read, so "yes" round-trips as
            // "YES".
            var flapGate = this.Flapgate ? "YES" : "NO";
            return SwmmParser.FormatParameters(this.LinkName, this.InletLoss.ToString(CultureInfo.InvariantCulture), this.OutletLoss.ToString(CultureInfo.InvariantCulture), this.Average.ToString(CultureInfo.InvariantCulture), flapGate);
        }

    }
}
