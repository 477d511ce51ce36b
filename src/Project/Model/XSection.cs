/*
 * Parses a cross-section line into a shape, four geometry numbers and an optional barrel count,
 * and writes it back. Most shapes take four numbers after the shape name. CUSTOM and IRREGULAR put
 * a curve name in one of those slots: CUSTOM in the second, IRREGULAR in the first. The
 * constructor stores that name in ShapeCurveName and leaves the matching GeoParameters slot at 0,
 * and ToString puts the name back into the same slot, so a parsed line round-trips.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;
    using System.Globalization;
    using FendaVia.Em2s;

    public class XSection : SwmmObject
    {
        public enum SectionShape
        {
            CIRCULAR,
            RECT_CLOSED,
            RECT_OPEN,
            TRAPEZOIDAL,
            TRIANGULAR,
            HORIZ_ELLIPSE,
            ARCH,
            PARABOLIC,
            POWER,
            RECT_TRIANGULAR,
            MODBASKETHANDLE,
            EGG,
            HORSESHOE,
            GOTHIC,
            CATENARY,
            SEMIELLIPTICAL,
            BASKETHANDLE,
            SEMICIRCULAR,
            CUSTOM,
            FORCE_MAIN,
            FILLED_CIRCULAR,
            VERT_ELLIPSE,
            RECT_ROUND,
            IRREGULAR,
            DUMMY
        }

        public XSection()
        {
            // There are always four slots. The constructor fills them by position, and ToString
            // reads all four.
            this.GeoParameters = new double[4];
        }

        public XSection(ProjectLine line)
            : this()
        {
            // NameId and LinkName both take the line name.
            this.NameId = line.Name;
            this.LinkName = line.Name;
            this.Shape = Parse(line.Properties[0]);
            // Built once from all properties joined by spaces, so every ParseDouble call below
            // gets the same message naming the whole line.
            var errorMessage = StringHelper.FormatInvariantCulture(ProjectResources.ValueIsNotDouble, string.Join(" ", line.Properties));
            if (this.Shape == SectionShape.CUSTOM)
            {
                // CUSTOM example: "CUSTOM 2.0 CURVE1 0 1" gives GeoParameters {2, 0, 0, 1} and
                // ShapeCurveName CURVE1; slot 1 stays 0.
                this.GeoParameters[0] = SwmmParser.ParseDouble(line.Properties[1], errorMessage);
                this.ShapeCurveName = line.Properties[2];
                this.GeoParameters[2] = SwmmParser.ParseDouble(line.Properties[3], errorMessage);
                this.GeoParameters[3] = SwmmParser.ParseDouble(line.Properties[4], errorMessage);
            }
            else if (this.Shape == SectionShape.IRREGULAR)
            {
                // IRREGULAR: property 1 is the curve name, and properties 2 to 4 fill slots 1 to
                // 3; slot 0 stays 0.
                this.GeoParameters[1] = SwmmParser.ParseDouble(line.Properties[2], errorMessage);
                this.GeoParameters[2] = SwmmParser.ParseDouble(line.Properties[3], errorMessage);
                this.GeoParameters[3] = SwmmParser.ParseDouble(line.Properties[4], errorMessage);
                this.ShapeCurveName = line.Properties[1];
            }
            else
            {
                // Every other shape, e.g. "CIRCULAR 1.5 0 0 0", maps properties 1 to 4 onto slots
                // 0 to 3, giving {1.5, 0, 0, 0}; all four must be numeric.
                for (var index = 0; index < 4; index++)
                {
                    this.GeoParameters[index] = SwmmParser.ParseDouble(line.Properties[index + 1], errorMessage);
                }
            }

            // A sixth property is the barrel count. With only five properties, BarrelParameters
            // stays null and ToString writes an empty string.
            if (line.Properties.Count >= 6)
            {
                this.BarrelParameters = SwmmParser.ParseDouble(line.Properties[5], errorMessage);
            }
        }

        public string LinkName { get; private set; }

        public string ShapeCurveName { get; private set; }

        public SectionShape Shape { get; private set; }

        public double[] GeoParameters { get; private set; }

        public double? BarrelParameters { get; private set; }

        public bool IsBarrel { get; private set; }

        public override string ToString()
        {
            var barrels = this.BarrelParameters.HasValue ? this.BarrelParameters.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
            // Mirrors the constructor: the curve name goes in the first slot for IRREGULAR and in
            // the second for CUSTOM; otherwise the stored numbers are written with the invariant
            // culture.
            var firstParameter = this.Shape == SectionShape.IRREGULAR ? this.ShapeCurveName : this.GeoParameters[0].ToString(CultureInfo.InvariantCulture);
            var secondParameter = this.Shape == SectionShape.CUSTOM ? this.ShapeCurveName : this.GeoParameters[1].ToString(CultureInfo.InvariantCulture);
            // Shape and the last two slots are passed as values rather than preformatted strings,
            // so their text comes from FormatParameters.
            return SwmmParser.FormatParameters(this.LinkName, this.Shape, firstParameter, secondParameter, this.GeoParameters[2], this.GeoParameters[3], barrels);
        }

        public static SectionShape Parse(string input)
        {
            // Unlike ParseSubAreaRouting and the RainGauge parsers, there is no ToUpper here, so
            // the match is case-sensitive and "circular" throws NotSupportedException naming the
            // input.
            switch (input)
            {
                case "CIRCULAR":
                    return SectionShape.CIRCULAR;

                case "RECT_CLOSED":
                    return SectionShape.RECT_CLOSED;

                case "RECT_OPEN":
                    return SectionShape.RECT_OPEN;

                case "TRAPEZOIDAL":
                    return SectionShape.TRAPEZOIDAL;

                case "TRIANGULAR":
                    return SectionShape.TRIANGULAR;

                case "HORIZ_ELLIPSE":
                    return SectionShape.HORIZ_ELLIPSE;

                case "ARCH":
                    return SectionShape.ARCH;

                case "PARABOLIC":
                    return SectionShape.PARABOLIC;

                case "POWER":
                    return SectionShape.POWER;

                case "RECT_TRIANGULAR":
                    return SectionShape.RECT_TRIANGULAR;

                case "MODBASKETHANDLE":
                    return SectionShape.MODBASKETHANDLE;

                case "EGG":
                    return SectionShape.EGG;

                case "HORSESHOE":
                    return SectionShape.HORSESHOE;

                case "GOTHIC":
                    return SectionShape.GOTHIC;

                case "CATENARY":
                    return SectionShape.CATENARY;

                case "SEMIELLIPTICAL":
                    return SectionShape.SEMIELLIPTICAL;

                case "BASKETHANDLE":
                    return SectionShape.BASKETHANDLE;

                case "SEMICIRCULAR":
                    return SectionShape.SEMICIRCULAR;

                case "CUSTOM":
                    return SectionShape.CUSTOM;

                case "FORCE_MAIN":
                    return SectionShape.FORCE_MAIN;

                case "FILLED_CIRCULAR":
                    return SectionShape.FILLED_CIRCULAR;

                case "VERT_ELLIPSE":
                    return SectionShape.VERT_ELLIPSE;

                case "RECT_ROUND":
                    return SectionShape.RECT_ROUND;

                case "IRREGULAR":
                    return SectionShape.IRREGULAR;

                case "DUMMY":
                    return SectionShape.DUMMY;

                default:
                    throw new NotSupportedException(StringHelper.FormatInvariantCulture(ProjectResources.StorageTypeNotSupported, input));
            }
        }
    }
}
