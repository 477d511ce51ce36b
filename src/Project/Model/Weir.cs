namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;
    using System.Globalization;

    /// <summary>
    /// A weir line: Name From To Type CrestHt Cd [Gated EndCon EndCoef Surcharge]. Missing values
    /// take the SWMM defaults (NO, 0, 0, YES) and are written back with them.
    /// </summary>
    public class Weir : Link
    {
        public Weir()
        {
            this.CanSurcharge = true;
        }

        public Weir(ProjectLine line)
            : this()
        {
            try
            {
                this.NameId = line.Name;
                this.InletNodeName = line.Properties[0];
                this.OutletNodeName = line.Properties[1];
                // The file spells V-NOTCH with a dash, the enum with an underscore.
                if (!SwmmParser.TryParseKeyword(line.Properties[2].Replace('-', '_'), out WeirType type))
                {
                    throw new NotSupportedException(SwmmParser.InvariantFormat(ProjectResources.WeirTypeNotSupported, this.NameId, line.Properties[2]));
                }

                this.Type = type;
                var weirError = SwmmParser.InvariantFormat(ProjectResources.FormatErrorOnWeirType, this.NameId, line.OriginalContent);
                // A star leaves the crest height null, so ToString writes the star back.
                if (!line.Properties[3].Equals("*", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.CrestHeight = SwmmParser.ParseDouble(line.Properties[3], weirError);
                }

                this.DischargeCoef = SwmmParser.ParseDouble(line.Properties[4], weirError);
                if (line.Properties.Count > 5)
                {
                    this.FlapGate = SwmmParser.ParseYesNo(line.Properties[5], SwmmParser.InvariantFormat(ProjectResources.FlapGatevalueError, line.Properties[5]));
                }

                var endError = SwmmParser.InvariantFormat(ProjectResources.FormatErrorEndContEndCoef, this.NameId, line.OriginalContent);
                this.EndContraction = SwmmParser.ParseOptionalDouble(line.Properties, 6, 0, endError);
                this.EndCoef = SwmmParser.ParseOptionalDouble(line.Properties, 7, 0, endError);
                if (line.Properties.Count > 8)
                {
                    this.CanSurcharge = SwmmParser.ParseYesNo(line.Properties[8], SwmmParser.InvariantFormat(ProjectResources.FlapGatevalueError, line.Properties[8]));
                }
            }
            catch (Exception e) when (e is not NotSupportedException)
            {
                throw new NotSupportedException("Values are not correct.", e);
            }
        }

        public override string TagName
        {
            get
            {
                return "WEIRS";
            }
        }

        public WeirType Type { get; internal set; }

        public double? CrestHeight { get; internal set; }

        public double DischargeCoef { get; internal set; }

        public bool FlapGate { get; internal set; }

        /// <summary>
        /// Number of end contractions.
        /// </summary>
        public double EndContraction { get; internal set; }

        /// <summary>
        /// Discharge coefficient of the triangular ends of a TRAPEZOIDAL weir.
        /// </summary>
        public double EndCoef { get; internal set; }

        public bool CanSurcharge { get; internal set; }

        public override string ToString()
        {
            var crestHeight = this.CrestHeight.HasValue ? this.CrestHeight.Value.ToString(CultureInfo.InvariantCulture) : "*";
            return SwmmParser.FormatParameters(this.NameId, this.InletNodeName, this.OutletNodeName, this.Type.ToString().Replace('_', '-'), crestHeight, this.DischargeCoef,
                this.FlapGate ? "YES" : "NO", this.EndContraction, this.EndCoef, this.CanSurcharge ? "YES" : "NO");
        }

        /// <summary>
        /// Members keep the order of Entities.WeirType, because the import copies the value by
        /// number.
        /// </summary>
        public enum WeirType
        {
            TRANSVERSE,
            SIDEFLOW,
            V_NOTCH,
            TRAPEZOIDAL
        }
    }
}
