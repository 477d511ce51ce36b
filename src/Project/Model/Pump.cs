/*
 * Reads a pump line into a link with its two nodes, curve, initial status and startup and shutoff
 * depths, and writes it back through ToString. The parsing constructor first chains to the default
 * one, so InitStatus stays true unless a fourth value is present. Any failure other than
 * NotSupportedException is rethrown as one, with the original as inner exception. ToString writes
 * all seven columns, so a three-value line comes back with its defaults filled in.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;

    /// <summary>
    /// A pump line: Name From To PumpCurve [Status Startup Shutoff]. A missing status is ON and
    /// missing depths are 0, as in SWMM.
    /// </summary>
    public class Pump : Link
    {
        public Pump()
        {
            this.InitStatus = true;
        }

        public Pump(ProjectLine line)
            : this()
        {
            try
            {
                this.NameId = line.Name;
                this.InletNodeName = line.Properties[0];
                this.OutletNodeName = line.Properties[1];
                this.PumpCurveName = line.Properties[2];
                if (line.Properties.Count > 3)
                {
                    // For example, "off" gives false, while "STOPPED" throws
                    // NotSupportedException.
                    this.InitStatus = ParseStatus(line.Properties[3]);
                }

                this.StartupDepth = SwmmParser.ParseOptionalDouble(line.Properties, 4, 0, ProjectResources.FormatErrorOnDoubleParse);
                this.ShutoffDepth = SwmmParser.ParseOptionalDouble(line.Properties, 5, 0, ProjectResources.FormatErrorOnDoubleParse);
            }
            catch (Exception e) when (e is not NotSupportedException)
            {
                // A line with fewer than three values fails on indexing and ends up here too.
                throw new NotSupportedException("Values are not correct.", e);
            }
        }

        public override string TagName
        {
            get
            {
                return "PUMPS";
            }
        }

        /// <summary>
        /// Pump curve name, or a star for an ideal pump.
        /// </summary>
        public string PumpCurveName { get; internal set; }

        /// <summary>
        /// True when the pump starts ON.
        /// </summary>
        public bool InitStatus { get; internal set; }

        public double StartupDepth { get; internal set; }

        public double ShutoffDepth { get; internal set; }

        public override string ToString()
        {
            // Status goes back in upper case, whatever case it was read in.
            return SwmmParser.FormatParameters(this.NameId, this.InletNodeName, this.OutletNodeName, this.PumpCurveName, this.InitStatus ? "ON" : "OFF", this.StartupDepth, this.ShutoffDepth);
        }

        private static bool ParseStatus(string input)
        {
            switch (input.ToUpperInvariant())
            {
                case "ON":
                    return true;
                case "OFF":
                    return false;
                default:
                    throw new NotSupportedException(SwmmParser.InvariantFormat(ProjectResources.InitStatusUnknown, input));
            }
        }
    }
}
