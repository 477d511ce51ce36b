namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An outfall line: Name Elev Type [StageData] [Gated [RouteTo]], where the stage data is the
    /// fixed stage, the tidal curve or the time series, as the type asks.
    /// </summary>
    public class Outfall : Node
    {
        public Outfall()
        {
        }

        public Outfall(ProjectLine line)
            : this()
        {
            try
            {
                this.NameId = line.Name;
                this.InvertElevation = SwmmParser.ParseDouble(line.Properties[0], this.GetDepthError(line));
                if (!SwmmParser.TryParseKeyword(line.Properties[1], out OutfallType type))
                {
                    throw new NotSupportedException(SwmmParser.InvariantFormat(ProjectResources.OutfallTypeNotSupported, line.Properties[1]));
                }

                this.Type = type;
                var index = 2;
                switch (this.Type)
                {
                    case OutfallType.FIXED:
                        this.FixedStageValue = SwmmParser.ParseDouble(line.Properties[index++], SwmmParser.InvariantFormat(ProjectResources.FormatErrorOnOutfallType, this.NameId, line.OriginalContent));
                        break;
                    case OutfallType.TIDAL:
                        this.TidalCurveName = line.Properties[index++];
                        break;
                    case OutfallType.TIMESERIES:
                        this.TSName = line.Properties[index++];
                        break;
                }

                // The flap gate and the subcatchment receiving the outflow are both optional;
                // no flap gate means NO.
                if (line.Properties.Count > index)
                {
                    this.FlapGate = SwmmParser.ParseYesNo(line.Properties[index], SwmmParser.InvariantFormat(ProjectResources.FlapGatevalueError, line.Properties[index]));
                }

                if (line.Properties.Count > index + 1)
                {
                    this.RouteTo = line.Properties[index + 1];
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
                return "OUTFALLS";
            }
        }

        public OutfallType Type { get; internal set; }

        /// <summary>
        /// Stage of a FIXED outfall.
        /// </summary>
        public double FixedStageValue { get; internal set; }

        /// <summary>
        /// Tidal curve of a TIDAL outfall.
        /// </summary>
        public string TidalCurveName { get; internal set; }

        /// <summary>
        /// Stage time series of a TIMESERIES outfall; null for the other types.
        /// </summary>
        public string TSName { get; internal set; }

        public bool FlapGate { get; internal set; }

        /// <summary>
        /// Subcatchment that receives the outflow; null when the line names none.
        /// </summary>
        public string RouteTo { get; internal set; }

        /// <summary>
        /// Writes the stage data that belongs to the current type, so an outfall switched to
        /// TIMESERIES is written with its time series.
        /// </summary>
        public override string ToString()
        {
            var parameters = new List<object> { this.NameId, this.InvertElevation, this.Type };
            switch (this.Type)
            {
                case OutfallType.FIXED:
                    parameters.Add(this.FixedStageValue);
                    break;
                case OutfallType.TIDAL:
                    parameters.Add(this.TidalCurveName);
                    break;
                case OutfallType.TIMESERIES:
                    parameters.Add(this.TSName);
                    break;
            }

            parameters.Add(this.FlapGate ? "YES" : "NO");
            if (!string.IsNullOrEmpty(this.RouteTo))
            {
                parameters.Add(this.RouteTo);
            }

            return SwmmParser.FormatParameters(parameters.ToArray());
        }

        /// <summary>
        /// Members keep the order of Entities.OutfallType, because the import copies the value by
        /// number.
        /// </summary>
        public enum OutfallType
        {
            FREE,
            FIXED,
            NORMAL,
            TIDAL,
            TIMESERIES
        }
    }
}
