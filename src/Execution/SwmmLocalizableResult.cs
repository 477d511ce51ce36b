using System.Collections.Generic;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Swmm.Project;

using DataSampleQuality = FendaVia.Em2s.TimeSeries.DataSampleQuality;

namespace FendaVia.Influx.Swmm.Execution;

/// <summary>
/// Represents a result detail for Swmm hydrologic model executions.
/// </summary>
internal class SwmmLocalizableResult
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SwmmLocalizableResult"/> class.
    /// </summary>
    public SwmmLocalizableResult()
    {
        // Starts empty so callers can append samples without a null check.
        Samples = [];
    }

    /// <summary>
    /// Gets or sets the name of the localizable result detail.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the location associated with this localizable result detail.
    /// </summary>
    public Location Location { get; set; }

    /// <summary>
    /// Gets or sets the collection of samples associated with the localizable result detail.
    /// </summary>
    public List<SampleDouble> Samples { get; set; }
}
