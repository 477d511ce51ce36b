namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A storage line: Name Elev MaxDepth InitDepth, then TABULAR Curve or FUNCTIONAL A1 A2 A0,
    /// then [Apond Fevap [Psi Ksat IMD]].
    /// </summary>
    public class Storage : Node
    {
        public Storage()
        {
            this.CurveParams = new List<double>();
            this.SeepageParams = new List<double>();
        }

        public Storage(ProjectLine line)
            : this()
        {
            try
            {
                this.NameId = line.Name;
                var depthError = this.GetDepthError(line);
                this.InvertElevation = SwmmParser.ParseDouble(line.Properties[0], depthError);
                this.MaxDepth = SwmmParser.ParseDouble(line.Properties[1], depthError);
                this.InitialDepth = SwmmParser.ParseDouble(line.Properties[2], depthError);
                if (!SwmmParser.TryParseKeyword(line.Properties[3], out StorageCurveType curveType))
                {
                    throw new NotSupportedException(SwmmParser.InvariantFormat(ProjectResources.StorageTypeNotSupported, this.NameId, line.Properties[3]));
                }

                this.CurveType = curveType;
                var index = 4;
                if (this.CurveType == StorageCurveType.TABULAR)
                {
                    this.CurveName = line.Properties[index++];
                }
                else
                {
                    // A1, A2 and A0 of the area function A1 * depth ^ A2 + A0.
                    var curveError = SwmmParser.InvariantFormat(ProjectResources.FormatErrorOnStorageCruve, this.CurveType, this.NameId, line.OriginalContent);
                    for (var i = 0; i < 3; i++)
                    {
                        this.CurveParams.Add(SwmmParser.ParseDouble(line.Properties[index++], curveError));
                    }
                }

                var paramsError = SwmmParser.InvariantFormat(ProjectResources.FormatErrorOnCurveParamsPondedEvapFactor, this.NameId, line.OriginalContent);
                this.PondedArea = SwmmParser.ParseOptionalDouble(line.Properties, index++, 0, paramsError);
                this.EvaporationFactor = SwmmParser.ParseOptionalDouble(line.Properties, index++, 0, paramsError);
                // Any values left are the seepage parameters, kept to be written back.
                this.SeepageParams.AddRange(line.Properties.Skip(index).Select(p => SwmmParser.ParseDouble(p, paramsError)));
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
                return "STORAGE";
            }
        }

        public StorageCurveType CurveType { get; internal set; }

        /// <summary>
        /// Storage curve of a TABULAR storage.
        /// </summary>
        public string CurveName { get; internal set; }

        /// <summary>
        /// A1, A2 and A0 of a FUNCTIONAL storage; empty for TABULAR.
        /// </summary>
        public List<double> CurveParams { get; private set; }

        public double EvaporationFactor { get; internal set; }

        /// <summary>
        /// Suction head, conductivity and initial deficit of the seepage; empty when the line has
        /// none.
        /// </summary>
        public List<double> SeepageParams { get; private set; }

        /// <summary>
        /// Residence time kept in the hotstart file; it is not part of the input line.
        /// </summary>
        public double HydraulicResidenceTime { get; set; }

        public override string ToString()
        {
            var parameters = new List<object> { this.NameId, this.InvertElevation, this.MaxDepth, this.InitialDepth, this.CurveType };
            if (this.CurveType == StorageCurveType.TABULAR)
            {
                parameters.Add(this.CurveName);
            }
            else
            {
                parameters.AddRange(this.CurveParams.Cast<object>());
            }

            parameters.Add(this.PondedArea);
            parameters.Add(this.EvaporationFactor);
            parameters.AddRange(this.SeepageParams.Cast<object>());
            return SwmmParser.FormatParameters(parameters.ToArray());
        }

        /// <summary>
        /// Members keep the order of Entities.StorageCurveType, because the import copies the
        /// value by number.
        /// </summary>
        public enum StorageCurveType
        {
            TABULAR,
            FUNCTIONAL
        }
    }
}
