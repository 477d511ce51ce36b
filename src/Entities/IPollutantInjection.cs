namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Injection pollutant in node entity
    /// </summary>
    public interface IPollutantInjection
    {
        /// <summary>
        /// The pollutant
        /// </summary>
        Pollutant Pollutant { get; }

        /// <summary>
        /// The swmm node
        /// </summary>
        NodeSwmm Node { get; }
    }
}
