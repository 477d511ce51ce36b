/*
 * Adds a settable string unique identifier to an influx entity.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Swmm.Entities
{
    public interface ISwmmEntity : IInfluxEntity
    {
        string UniqueIdentifier { get; set; }
    }
}
