namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;

    /// <summary>
    /// A junction line: Name Elev [MaxDepth InitDepth SurDepth Aponded]. Missing depths and area
    /// are 0, as in SWMM, and are written back as 0.
    /// </summary>
    public class Junction : Node
    {
        public Junction()
        {
        }

        public Junction(ProjectLine line)
            : this()
        {
            try
            {
                this.NameId = line.Name;
                // A junction has at most five values; a further one would be a second invert,
                // which is not supported.
                if (line.Properties.Count > 5)
                {
                    throw new NotSupportedException(SwmmParser.InvariantFormat(ProjectResources.JunctionDoubleError, line.OriginalContent, this.NameId));
                }

                var error = this.GetDepthError(line);
                this.InvertElevation = SwmmParser.ParseDouble(line.Properties[0], error);
                this.MaxDepth = SwmmParser.ParseOptionalDouble(line.Properties, 1, 0, error);
                this.InitialDepth = SwmmParser.ParseOptionalDouble(line.Properties, 2, 0, error);
                this.SurchargeDepth = SwmmParser.ParseOptionalDouble(line.Properties, 3, 0, error);
                this.PondedArea = SwmmParser.ParseOptionalDouble(line.Properties, 4, 0, error);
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
                return "JUNCTIONS";
            }
        }

        public double SurchargeDepth { get; internal set; }

        public override string ToString()
        {
            return SwmmParser.FormatParameters(this.NameId, this.InvertElevation, this.MaxDepth, this.InitialDepth, this.SurchargeDepth, this.PondedArea);
        }
    }
}
