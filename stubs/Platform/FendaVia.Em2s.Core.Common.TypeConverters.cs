// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Em2s.Core.Common.TypeConverters.
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Core.Common.TypeConverters;

/// <summary>
/// The changes of time series tracked since the last commit.
/// </summary>
public class TimeSeriesTrackerChangeSet
{
    /// <summary>
    /// Gets the changes, one per changed series.
    /// </summary>
    public Collection<TimeSeriesTrackerChange> Changes { get; } = new Collection<TimeSeriesTrackerChange>();
}

/// <summary>
/// A change of one time series: its samples changed from <see cref="StartTime"/> on.
/// </summary>
public class TimeSeriesTrackerChange
{
    /// <summary>
    /// Gets or sets the id of the changed series.
    /// </summary>
    public Guid TimeSeriesId { get; set; }

    /// <summary>
    /// Gets or sets the time of the earliest changed sample.
    /// </summary>
    public DateTime StartTime { get; set; }
}
