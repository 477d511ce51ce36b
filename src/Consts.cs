using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;

namespace FendaVia.Influx.Swmm
{
    [ExcludeFromCodeCoverage]
    internal static class Consts
    {
        /// <summary>
        /// The data contract namespace
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "string")]
        public const string DataContractNamespace = "http://schemas.fendavia.com/influx/swmm/1.0.0";

        /// <summary>
        /// The data contract namespace of the SWMM entities; the same value as <see cref="DataContractNamespace"/>.
        /// </summary>
        public const string InfluxSwmmEntityAddress = DataContractNamespace;

        /// <summary>
        /// Trace source named after this namespace, so Swmm classes share one logging switch.
        /// </summary>
        public static TraceSource CreateTraceSource()
        {
            return typeof(Consts).Namespace.Create();
        }
    }
}
