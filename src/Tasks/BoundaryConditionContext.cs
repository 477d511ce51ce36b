/*
 * Groups an execution entity store, time-series and inp-file services, time query options, a run
 * directory, a cancellation token and an external-file flag into one sealed record whose values
 * are fixed once set through init.
 */
using FendaVia.Influx.Execution;
using FendaVia.Influx.Swmm.Configuration;

namespace FendaVia.Influx.Swmm.Tasks;

internal sealed record BoundaryConditionContext
{
  internal IExecutionEntityStore ExecutionEntityStore { get; init; }

  internal ISwmmTimeSeriesService SwmmTimeSeriesService { get; init; }

  internal SwmmTimeQueryOptions TimeQueryOptions { get; init; }

  internal IInpFileService LoadedInpFileService { get; init; }

  internal string RunDirectory { get; init; }

  internal CancellationToken CancellationToken { get; init; }

  internal bool WriteTimeSeriesInExternalFile { get; init; }
}
