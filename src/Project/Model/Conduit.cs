/*
 * Holds one conduit record. The line constructor reads a parsed project line by position into node
 * names, length, roughness, offsets and flows, and ToString writes the same fields back in that
 * order through SwmmParser.FormatParameters. An asterisk offset is kept as null on read and
 * written back as an asterisk, so the placeholder survives a round trip.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;
    using System.Globalization;

    public class Conduit : Link
    {
        public Conduit()
        {
        }

        public Conduit(ProjectLine line)
            : this()
        {
            // Any failure inside, including a missing property index, a null offset field or a
            // parse error, is replaced by one NotSupportedException with a fixed message, and the
            // caught exception is not attached.
            try
            {
                this.NameId = line.Name;
                this.InletNodeName = line.Properties[0];
                this.OutletNodeName = line.Properties[1];
                this.Length = SwmmParser.ParseDouble(line.Properties[2], ProjectResources.FormatErrorOnDoubleParse);
                this.ManningN = SwmmParser.ParseDouble(line.Properties[3], ProjectResources.FormatErrorOnDoubleParse);
                // Offsets are optional: a literal "*" leaves InletOffset null instead of parsing
                // it, and ToString relies on that null to emit "*" again.
                if (!line.Properties[4].Equals("*", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.InletOffset = SwmmParser.ParseDouble(line.Properties[4], ProjectResources.FormatErrorOnDoubleParse);
                }

                if (!line.Properties[5].Equals("*", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.OutletOffset = SwmmParser.ParseDouble(line.Properties[5], ProjectResources.FormatErrorOnDoubleParse);
                }

                // An absent initial or maximum flow becomes 0, so a missing max flow is written back
                // as 0.
                this.InitFlow = SwmmParser.ParseOptionalDouble(line.Properties, 6, 0, ProjectResources.FormatErrorOnDoubleParse);
                this.MaxFlow = SwmmParser.ParseOptionalDouble(line.Properties, 7, 0, ProjectResources.FormatErrorOnDoubleParse);
            }
            catch(Exception)
            {
                throw new NotSupportedException("Values are not correct.");
            }
        }

        /// <summary>
        /// Fixed tag for conduit records, distinct from the "ORIFICES" tag that Orifice returns.
        /// </summary>
        public override string TagName
        {
            get
            {
                return "CONDUITS";
            }
        }

        public double InitFlow { get; set; }

        public double? OutletOffset { get; private set; }

        public double? MaxFlow { get; private set; }

        public double Length { get; private set; }

        public double ManningN { get; private set; }

        public double? InletOffset { get; private set; }

        public override string ToString()
        {
            var inletOffset = this.InletOffset.HasValue ? this.InletOffset.Value.ToString(CultureInfo.InvariantCulture) : "*";
            var outletOffset = this.OutletOffset.HasValue ? this.OutletOffset.Value.ToString(CultureInfo.InvariantCulture) : "*";
            // A null MaxFlow is written as "0" rather than "*", unlike the two offsets.
            var maxFlow = this.MaxFlow.HasValue ? this.MaxFlow.Value.ToString(CultureInfo.InvariantCulture) : "0";
            
            return SwmmParser.FormatParameters(this.NameId, this.InletNodeName, this.OutletNodeName, this.Length, this.ManningN, inletOffset, outletOffset, this.InitFlow, maxFlow);
        }
    }
}
