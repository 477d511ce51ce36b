using System;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Contains method to handle pattern types.
    /// </summary>
    public static class PatternTypeHelper
    {
        /// <summary>
        /// Method to convert an Influx pattern to a Swmm pattern.
        /// </summary>
        /// <param name="influxPattern">The Influx pattern to convert.</param>
        /// <returns>A Swmm pattern.</returns>
        /// <exception cref="System.NotSupportedException">Thrown if the pattern is not supported.</exception>
        public static FendaVia.Influx.Swmm.Project.Model.Pattern.PatternType ConvertToSwmm(Entities.PatternType influxPattern)
        {
            // Every type accepted by Pattern validation has a case here; any other value throws
            // NotSupportedException.
            switch (influxPattern)
            {
                case PatternType.DAILY:
                    return FendaVia.Influx.Swmm.Project.Model.Pattern.PatternType.DAILY;
                case Entities.PatternType.WEEKEND:
                    return FendaVia.Influx.Swmm.Project.Model.Pattern.PatternType.WEEKEND;
                case Entities.PatternType.MONTHLY:
                    return FendaVia.Influx.Swmm.Project.Model.Pattern.PatternType.MONTHLY;
                case Entities.PatternType.HOURLY:
                    return FendaVia.Influx.Swmm.Project.Model.Pattern.PatternType.HOURLY;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
