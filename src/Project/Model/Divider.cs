namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A divider line: Name Elev DivLink, then OVERFLOW, CUTOFF Qmin, TABULAR Curve or
    /// WEIR Qmin Ht Cd, then [MaxDepth InitDepth SurDepth Aponded].
    /// </summary>
    public class Divider : Node
    {
        public Divider()
        {
        }

        public Divider(ProjectLine line)
            : this()
        {
            try
            {
                this.NameId = line.Name;
                var depthError = this.GetDepthError(line);
                this.InvertElevation = SwmmParser.ParseDouble(line.Properties[0], depthError);
                this.DivertedLink = line.Properties[1];
                if (!SwmmParser.TryParseKeyword(line.Properties[2], out DividerType type))
                {
                    throw new NotSupportedException(SwmmParser.InvariantFormat(ProjectResources.DividerTypeNotSupported, this.NameId, line.Properties[2]));
                }

                this.Type = type;
                var index = 3;
                switch (this.Type)
                {
                    case DividerType.CUTOFF:
                        this.MinFlow = SwmmParser.ParseDouble(line.Properties[index++], ProjectResources.FormatErrorOnDoubleParse);
                        break;
                    case DividerType.TABULAR:
                        this.CurveName = line.Properties[index++];
                        break;
                    case DividerType.WEIR:
                        this.MinFlow = SwmmParser.ParseDouble(line.Properties[index++], ProjectResources.FormatErrorOnDoubleParse);
                        this.HeightWeir = SwmmParser.ParseDouble(line.Properties[index++], ProjectResources.FormatErrorOnDoubleParse);
                        this.Coefficient = SwmmParser.ParseDouble(line.Properties[index++], ProjectResources.FormatErrorOnDoubleParse);
                        break;
                }

                this.MaxDepth = SwmmParser.ParseOptionalDouble(line.Properties, index, 0, depthError);
                this.InitialDepth = SwmmParser.ParseOptionalDouble(line.Properties, index + 1, 0, depthError);
                this.SurchargeDepth = SwmmParser.ParseOptionalDouble(line.Properties, index + 2, 0, depthError);
                this.PondedArea = SwmmParser.ParseOptionalDouble(line.Properties, index + 3, 0, depthError);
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
                return "DIVIDERS";
            }
        }

        public DividerType Type { get; internal set; }

        /// <summary>
        /// Link that receives the diverted flow.
        /// </summary>
        public string DivertedLink { get; internal set; }

        /// <summary>
        /// Diversion curve of a TABULAR divider.
        /// </summary>
        public string CurveName { get; internal set; }

        /// <summary>
        /// Cutoff flow of a CUTOFF or WEIR divider.
        /// </summary>
        public double MinFlow { get; internal set; }

        /// <summary>
        /// Maximum height of a WEIR divider.
        /// </summary>
        public double HeightWeir { get; internal set; }

        /// <summary>
        /// Discharge coefficient of a WEIR divider.
        /// </summary>
        public double Coefficient { get; internal set; }

        public double SurchargeDepth { get; internal set; }

        /// <summary>
        /// The numeric parameters the type reads: Qmin for CUTOFF, Qmin, Ht and Cd for WEIR,
        /// none otherwise.
        /// </summary>
        public double[] DividerParams
        {
            get
            {
                switch (this.Type)
                {
                    case DividerType.CUTOFF:
                        return new[] { this.MinFlow };
                    case DividerType.WEIR:
                        return new[] { this.MinFlow, this.HeightWeir, this.Coefficient };
                    default:
                        return new double[0];
                }
            }
        }

        public override string ToString()
        {
            var parameters = new List<object> { this.NameId, this.InvertElevation, this.DivertedLink, this.Type };
            if (this.Type == DividerType.TABULAR)
            {
                parameters.Add(this.CurveName);
            }
            else
            {
                parameters.AddRange(this.DividerParams.Cast<object>());
            }

            parameters.AddRange(new object[] { this.MaxDepth, this.InitialDepth, this.SurchargeDepth, this.PondedArea });
            return SwmmParser.FormatParameters(parameters.ToArray());
        }

        /// <summary>
        /// Members keep the order of Entities.DividerType, because the import copies the value by
        /// number.
        /// </summary>
        public enum DividerType
        {
            OVERFLOW,
            CUTOFF,
            TABULAR,
            WEIR
        }
    }
}
