/*
 * Parses a subarea line for one subcatchment into six required values and an optional seventh, and
 * writes them back in the same order. Routing is read and written as an upper-case token, and a
 * missing routed percentage is written as an empty string.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;
    using System.Globalization;
    using FendaVia.Em2s;

    public class SubArea
    {
        /// <summary>
        /// Members are matched against the upper-cased input in ParseSubAreaRouting and written
        /// back upper-cased in ToString.
        /// </summary>
        public enum SubAreaRouting
        {
            Outlet,
            Impervious,
            Pervious
        }

        public SubArea()
        {

        }

        public SubArea(ProjectLine line)
            : this()
        {
            this.Subcatchment = line.Name;
            this.NImpervious = SwmmParser.ParseDouble(line.Properties[0], ProjectResources.FormatErrorOnDoubleParse);
            this.NPervious = SwmmParser.ParseDouble(line.Properties[1], ProjectResources.FormatErrorOnDoubleParse);
            // Property 2 is the impervious initial loss and property 3 the pervious one; ToString
            // keeps this order.
            this.InitialLossImpervious = SwmmParser.ParseDouble(line.Properties[2], ProjectResources.FormatErrorOnDoubleParse);
            this.InitialLossPervious = SwmmParser.ParseDouble(line.Properties[3], ProjectResources.FormatErrorOnDoubleParse);
            this.NoInitialLossImperviousPercentage = SwmmParser.ParseDouble(line.Properties[4], ProjectResources.FormatErrorOnDoubleParse);
            this.Routing = ParseSubAreaRouting(line.Properties[5]);
            // The seventh value is optional. If it is absent or blank, RoutedPercentage stays
            // null; e.g. a line ending in "OUTLET" gives Routing Outlet and no percentage.
            if (line.Properties.Count > 6 && !string.IsNullOrWhiteSpace(line.Properties[6]))
            {
                this.RoutedPercentage = SwmmParser.ParseDouble(line.Properties[6], ProjectResources.FormatErrorOnDoubleParse);
            }
        }

        public string Subcatchment { get; set; }

        public double NImpervious { get; set; }

        public double NPervious { get; set; }

        public double InitialLossPervious { get; set; }

        public double InitialLossImpervious { get; set; }

        public double NoInitialLossImperviousPercentage { get; set; }

        public SubAreaRouting Routing { get; set; }

        public double? RoutedPercentage { get; set; }

        public override string ToString()
        {
            // Routing is written in upper case, e.g. SubAreaRouting.Pervious becomes "PERVIOUS",
            // which is what ParseSubAreaRouting accepts.
            return SwmmParser.FormatParameters(this.Subcatchment, this.NImpervious.ToString(CultureInfo.InvariantCulture), this.NPervious.ToString(CultureInfo.InvariantCulture),
                this.InitialLossImpervious.ToString(CultureInfo.InvariantCulture), this.InitialLossPervious.ToString(CultureInfo.InvariantCulture),
                this.NoInitialLossImperviousPercentage.ToString(CultureInfo.InvariantCulture), this.Routing.ToString().ToUpper(),
                this.RoutedPercentage.HasValue ? this.RoutedPercentage.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
        }

        internal static SubAreaRouting ParseSubAreaRouting(string input)
        {
            // ToUpper makes the match case-insensitive. Any other token throws
            // NotSupportedException naming the input.
            switch (input.ToUpper())
            {
                case "OUTLET":
                    return SubAreaRouting.Outlet;

                case "IMPERVIOUS":
                    return SubAreaRouting.Impervious;

                case "PERVIOUS":
                    return SubAreaRouting.Pervious;

                default:
                    throw new NotSupportedException(StringHelper.FormatInvariantCulture(ProjectResources.StorageTypeNotSupported, input));
            }
        }
    }
}
