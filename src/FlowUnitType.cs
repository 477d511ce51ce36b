namespace FendaVia.Influx.Swmm
{
    /// <summary>
    /// The flow unit type supported by SWMM
    /// </summary>
    public enum FlowUnitType
    {
        /// <summary>
        /// The US Unit
        /// </summary>
        CFS,
        /// <summary>
        /// The US Unit
        /// </summary>
        GPM,
        /// <summary>
        /// The US Unit
        /// </summary>
        MGD,
        /// <summary>
        /// The SI Unit
        /// </summary>
        CMS,
        /// <summary>
        /// The SI Unit
        /// </summary>
        LPS,
        /// <summary>
        /// The SI Unit
        /// </summary>
        MLD,
    }
}
