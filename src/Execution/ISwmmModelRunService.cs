using FendaVia.Influx.Model.Hydraulic;

namespace FendaVia.Influx.Swmm.Execution
{
    /// <summary>
    /// Run service of the SWMM models, registered with the hydraulic run service factory for
    /// <see cref="Entities.SwmmModel"/>.
    /// </summary>
    public interface ISwmmModelRunService : IHydraulicModelRunService
    {
    }
}
