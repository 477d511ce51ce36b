/*
 * Groups a base name and model object ID with a line data source; its properties can be set only
 * at initialization.
 */
using FendaVia.Influx.Swmm.Tasks;

namespace FendaVia.Influx.Swmm;

internal record ModelAssociation
{
    internal string BaseName { get; init; }
    internal string ModelObjectId { get; init; }
    internal ILineDataSource LineDataSource { get; init; }
}
