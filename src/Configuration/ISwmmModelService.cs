/*
 * Generates series from a SWMM model's settings, saving them through the given save-changes
 * context.
 */
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Swmm.Entities;

namespace FendaVia.Influx.Swmm.Configuration
{
    internal interface ISwmmModelService
    {
        void GenerateSeriesFromSettings(SwmmModel swmmModel,
                                        IInfluxEntitySaveChangesContext context);
    }
}
