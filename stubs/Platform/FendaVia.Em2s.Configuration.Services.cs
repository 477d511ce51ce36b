// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Em2s.Configuration.Services.
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Model.Hydraulic;

namespace FendaVia.Em2s.Configuration.Services;

/// <summary>
/// A series source fed by an element of a hydraulic model's results.
/// </summary>
public class HydraulicModelScalarDataSource : InfluxEntity
{
    /// <summary>
    /// Gets or sets the identifier of the model element (node, link or catchment) the series reads.
    /// </summary>
    public string ModelIdentifier { get; set; }
}

/// <summary>
/// A model that narrows the sources readable for a run.
/// </summary>
public interface IReadableSourcesFilterable
{
    /// <summary>
    /// Returns the sources of <paramref name="sources"/> the run of <paramref name="runConfiguration"/> reads.
    /// </summary>
    List<HydraulicModelScalarDataSource> FilterCatchmentsRelatedSources(RunConfiguration runConfiguration, IEnumerable<HydraulicModelScalarDataSource> sources);
}

/// <summary>
/// Severity of a log entry.
/// </summary>
public enum Severity
{
    /// <summary>An error.</summary>
    Error,
}
