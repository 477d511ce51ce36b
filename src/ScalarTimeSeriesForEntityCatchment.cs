/*
 * Pairs one catchment entity with one scalar time series as an immutable record.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Swmm;

internal record ScalarTimeSeriesForEntityCatchment
{
  internal Catchment EntityCatchment { get; init; }

  internal ScalarTimeSeries TimeSeries { get; init; }
}
