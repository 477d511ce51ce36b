namespace FendaVia.Influx.Swmm
{
    /// <summary>
    /// Data contract namespaces of the SWMM entities, by schema version.
    /// </summary>
    internal static class SwmmModelNamespace
    {
        /// <summary>
        /// The namespace of schema version 1.0.0.
        /// </summary>
        public const string ValueV10 = Consts.DataContractNamespace;
    }
}
