/*
 * Maps the keyword at the start of a tag line to SwmmElementType; SwmmTag uses it for its Type
 * field.
 */
namespace FendaVia.Influx.Swmm.Project.Model;

public static class SwmmElementTypeParser
{
    public static SwmmElementType ParseElementType(string input)
    {
        // Matching is case-insensitive through ToUpper, so "node" and "Node" both give NODE.
        // Surrounding spaces are not trimmed, so " NODE" fails to match.
        switch (input.ToUpper())
        {
            case "GAGE":
                return SwmmElementType.GAGE;

            case "SUBCATCH":
                return SwmmElementType.SUBCATCH;

            case "NODE":
                return SwmmElementType.NODE;

            case "LINK":
                return SwmmElementType.LINK;

            case "POLLUT":
                return SwmmElementType.POLLUT;

            case "LANDUSE":
                return SwmmElementType.LANDUSE;

            case "TIMEPATTERN":
                return SwmmElementType.TIMEPATTERN;

            case "CURVE":
                return SwmmElementType.CURVE;

            case "TSERIES":
                return SwmmElementType.TSERIES;

            case "CONTROL":
                return SwmmElementType.CONTROL;

            case "TRANSECT":
                return SwmmElementType.TRANSECT;

            case "AQUIFER":
                return SwmmElementType.AQUIFER;

            case "UNITHYD":
                return SwmmElementType.UNITHYD;

            case "SNOWMELT":
                return SwmmElementType.SNOWMELT;

            case "SHAPE":
                return SwmmElementType.SHAPE;

            case "LID":
                return SwmmElementType.LID;

            // Any other keyword, including an empty string, throws NotSupportedException with the
            // input in its message. A null input fails earlier, at ToUpper.
            default:
                throw new NotSupportedException(String.Format("{0} not supported", input));
        }
    }
}
