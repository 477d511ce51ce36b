namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;

    public static class InfiltrationModeParser
    {
        /// <summary>
        /// Reads the INFILTRATION option, ignoring case. An empty value is HORTON, the SWMM
        /// default, and MODIFIED_HORTON reads as HORTON because its lines have the same columns.
        /// Other methods throw NotSupportedException.
        /// </summary>
        public static InfiltrationMode Parse(string input)
        {
            switch (input.ToUpperInvariant())
            {
                case "":
                case "HORTON":
                case "MODIFIED_HORTON":
                    return InfiltrationMode.HORTON;

                case "CURVE_NUMBER":
                    return InfiltrationMode.CURVE_NUMBER;

                default:
                    throw new NotSupportedException(SwmmParser.InvariantFormat(ProjectResources.UnknownType, input, "OPTIONS"));
            }
        }
    }
}
