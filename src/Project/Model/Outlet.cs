namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// An outlet line: Name From To Offset, then TABULAR/DEPTH or TABULAR/HEAD with a curve, or
    /// FUNCTIONAL/DEPTH or FUNCTIONAL/HEAD with a coefficient and an exponent, then [Gated].
    /// </summary>
    public class Outlet : Link
    {
        public Outlet()
        {
        }

        public Outlet(ProjectLine line)
            : this()
        {
            try
            {
                this.NameId = line.Name;
                this.InletNodeName = line.Properties[0];
                this.OutletNodeName = line.Properties[1];
                // A star leaves the offset null, so ToString writes the star back.
                if (!line.Properties[2].Equals("*", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.InletOffset = SwmmParser.ParseDouble(line.Properties[2], ProjectResources.FormatErrorOnDoubleParse);
                }

                this.Type = ParseOutletType(line.Properties[3], this.NameId);
                var index = 4;
                if (this.IsTabular)
                {
                    this.CurveName = line.Properties[index++];
                }
                else
                {
                    this.Coefficient = SwmmParser.ParseDouble(line.Properties[index++], ProjectResources.FormatErrorOnDoubleParse);
                    this.Exponent = SwmmParser.ParseDouble(line.Properties[index++], ProjectResources.FormatErrorOnDoubleParse);
                }

                if (line.Properties.Count > index)
                {
                    this.FlapGate = SwmmParser.ParseYesNo(line.Properties[index], SwmmParser.InvariantFormat(ProjectResources.FlagateStatusUnknown, line.Properties[index]));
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
                return "OUTLETS";
            }
        }

        public double? InletOffset { get; internal set; }

        public OutletType Type { get; internal set; }

        /// <summary>
        /// Rating curve of a tabular outlet.
        /// </summary>
        public string CurveName { get; internal set; }

        /// <summary>
        /// Coefficient of a functional outlet.
        /// </summary>
        public double Coefficient { get; internal set; }

        /// <summary>
        /// Exponent of a functional outlet.
        /// </summary>
        public double Exponent { get; internal set; }

        public bool FlapGate { get; internal set; }

        private bool IsTabular => this.Type == OutletType.TABULAR_DEPTH || this.Type == OutletType.TABULAR_HEAD;

        public override string ToString()
        {
            var inletOffset = this.InletOffset.HasValue ? this.InletOffset.Value.ToString(CultureInfo.InvariantCulture) : "*";
            var parameters = new List<object> { this.NameId, this.InletNodeName, this.OutletNodeName, inletOffset, this.Type.ToString().Replace('_', '/') };
            if (this.IsTabular)
            {
                parameters.Add(this.CurveName);
            }
            else
            {
                parameters.Add(this.Coefficient);
                parameters.Add(this.Exponent);
            }

            parameters.Add(this.FlapGate ? "YES" : "NO");
            return SwmmParser.FormatParameters(parameters.ToArray());
        }

        /// <summary>
        /// The file spells the types with a slash, the enum with an underscore. TABULAR and
        /// FUNCTIONAL alone are the depth forms, as in SWMM.
        /// </summary>
        private static OutletType ParseOutletType(string input, string name)
        {
            var keyword = input.Replace('/', '_');
            if (string.Equals(keyword, "TABULAR", StringComparison.InvariantCultureIgnoreCase))
                return OutletType.TABULAR_DEPTH;
            if (string.Equals(keyword, "FUNCTIONAL", StringComparison.InvariantCultureIgnoreCase))
                return OutletType.FUNCTIONAL_DEPTH;
            if (SwmmParser.TryParseKeyword(keyword, out OutletType type))
                return type;
            throw new NotSupportedException(SwmmParser.InvariantFormat(ProjectResources.OutletTypeNotSupported, name, input));
        }

        /// <summary>
        /// Members keep the order of Entities.OutletType, because the import copies the value by
        /// number.
        /// </summary>
        public enum OutletType
        {
            TABULAR_DEPTH,
            TABULAR_HEAD,
            FUNCTIONAL_DEPTH,
            FUNCTIONAL_HEAD
        }
    }
}
