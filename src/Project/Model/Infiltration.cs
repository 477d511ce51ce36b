namespace FendaVia.Influx.Swmm.Project.Model
{
    /// <summary>
    /// An infiltration line, whose columns follow the INFILTRATION option:
    /// Subcat MaxRate MinRate Decay DryTime MaxInfil for HORTON, Subcat CurveNo Ksat DryTime for
    /// CURVE_NUMBER.
    /// </summary>
    public class Infiltration : SwmmObject
    {
        public Infiltration(ProjectLine line, InfiltrationMode mode)
        {
            this.NameId = line.Name;
            this.Mode = mode;
            if (mode == InfiltrationMode.HORTON)
            {
                this.MaxRate = SwmmParser.ParseDouble(line.Properties[0], ProjectResources.FormatErrorOnDoubleParse);
                this.MinRate = SwmmParser.ParseDouble(line.Properties[1], ProjectResources.FormatErrorOnDoubleParse);
                this.Decay = SwmmParser.ParseDouble(line.Properties[2], ProjectResources.FormatErrorOnDoubleParse);
                this.DryTime = SwmmParser.ParseDouble(line.Properties[3], ProjectResources.FormatErrorOnDoubleParse);
                this.MaxInfiltration = SwmmParser.ParseDouble(line.Properties[4], ProjectResources.FormatErrorOnDoubleParse);
            }
            else
            {
                this.CurveNumber = SwmmParser.ParseDouble(line.Properties[0], ProjectResources.FormatErrorOnDoubleParse);
                this.Conductivity = SwmmParser.ParseDouble(line.Properties[1], ProjectResources.FormatErrorOnDoubleParse);
                this.DryTime = SwmmParser.ParseDouble(line.Properties[2], ProjectResources.FormatErrorOnDoubleParse);
            }
        }

        /// <summary>
        /// Method the line was read with; it decides the columns written back.
        /// </summary>
        public InfiltrationMode Mode { get; private set; }

        /// <summary>
        /// Horton maximum infiltration rate.
        /// </summary>
        public double MaxRate { get; private set; }

        /// <summary>
        /// Horton minimum infiltration rate.
        /// </summary>
        public double MinRate { get; private set; }

        /// <summary>
        /// Horton decay constant.
        /// </summary>
        public double Decay { get; private set; }

        /// <summary>
        /// Horton maximum infiltration volume.
        /// </summary>
        public double MaxInfiltration { get; private set; }

        /// <summary>
        /// SCS curve number.
        /// </summary>
        public double CurveNumber { get; private set; }

        /// <summary>
        /// Hydraulic conductivity of the curve number method; SWMM no longer uses it but keeps the
        /// column.
        /// </summary>
        public double Conductivity { get; private set; }

        /// <summary>
        /// Days for a fully saturated soil to dry, for both methods.
        /// </summary>
        public double DryTime { get; private set; }

        public override string ToString()
        {
            if (this.Mode == InfiltrationMode.HORTON)
            {
                return SwmmParser.FormatParameters(this.NameId, this.MaxRate, this.MinRate, this.Decay, this.DryTime, this.MaxInfiltration);
            }

            return SwmmParser.FormatParameters(this.NameId, this.CurveNumber, this.Conductivity, this.DryTime);
        }
    }
}
