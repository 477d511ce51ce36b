using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Time Series to force model elevations
    /// </summary>
    public interface IForcingInputHead
    {
        /// <summary>
        /// Time series whose values force the head at the element.
        /// </summary>
        ModelScalarInput HeadForceTimeSeries { get; set; }
    }
}
