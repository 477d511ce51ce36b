/*
 * Holds one orifice record, parsed by position from a project line and written back in the same
 * field order by ToString. The type text has hyphens replaced by underscores and is matched
 * case-insensitively against the two supported kinds. A "*" crest height stays null and is written
 * back as "*".
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;
    using System.Globalization;

    using FendaVia.Em2s;

    public class Orifice : Link
    {
        public Orifice()
        {
        }

        public Orifice(ProjectLine line)
            : this()
        {
            // Every exception inside, including the type error raised by ParseOrifice, surfaces as
            // the same NotSupportedException with a fixed message, so the specific cause is lost.
            try
            {
                this.NameId = line.Name;
                this.InletNodeName = line.Properties[0];
                this.OutletNodeName = line.Properties[1];
                this.Type = ParseOrifice(line.Properties[2].Replace('-', '_'));
                if (!line.Properties[3].Equals("*", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.CrestHeight = SwmmParser.ParseDouble(line.Properties[3], ProjectResources.FormatErrorOnDoubleParse);
                }

                this.DischargeCoef = SwmmParser.ParseDouble(line.Properties[4], ProjectResources.FormatErrorOnDoubleParse);
                // Only the exact upper-case text "YES" sets the flag; "yes", "NO" or any other
                // value gives false.
                this.FlapGate = line.Properties[5] != null && line.Properties[5].Equals("YES");
                // A null property 6 gives an open/close time of 0; if the index is absent, the
                // access still throws and is wrapped above.
                this.OpenClosetime = line.Properties[6] != null ? SwmmParser.ParseDouble(line.Properties[6], ProjectResources.FormatErrorOnDoubleParse) : 0;
            }
            catch(Exception)
            {
                throw new NotSupportedException("Values are not correct.");
            }
        }

        public override string TagName
        {
            get
            {
                return "ORIFICES";
            }
        }

        public OrificeType Type { get; internal set; }

        public double? CrestHeight { get; internal set; }

        public double DischargeCoef { get; internal set; }

        public bool FlapGate { get; internal set; }

        public double OpenClosetime { get; internal set; }

        public override string ToString()
        {
            var flap = this.FlapGate ? "YES" : "NO";
            return SwmmParser.FormatParameters(this.NameId, this.InletNodeName, this.OutletNodeName, this.Type, this.CrestHeight.HasValue ? this.CrestHeight.Value.ToString(CultureInfo.InvariantCulture) : "*", this.DischargeCoef, flap, this.OpenClosetime);
        }

        /// <summary>
        /// Upper-cases the input before matching, so "side" and "Side" both give SIDE; any other
        /// text throws with the input in the message.
        /// </summary>
        internal static OrificeType ParseOrifice(string input)
        {
            switch (input.ToUpper())
            {
                case "BOTTOM":
                    return OrificeType.BOTTOM;
                case "SIDE":
                    return OrificeType.SIDE;
                default:
                    throw new NotSupportedException(StringHelper.FormatInvariantCulture(ProjectResources.OrificeTypeNotSupported, input));
            }
        }

        public enum OrificeType
        {
            BOTTOM,
            SIDE
        }
    }
}
