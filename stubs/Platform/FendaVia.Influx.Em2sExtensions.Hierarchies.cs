// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.Em2sExtensions.Hierarchies.
using Lordetro.Em2s.Application.Hierarchy;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies;

/// <summary>
/// The hierarchies the Influx platform defines.
/// </summary>
public static class StandardHierarchies
{
    /// <summary>
    /// Gets the system hierarchy, which shows the models and their results.
    /// </summary>
    public static HierarchyDefinition System { get; } = new HierarchyDefinition("System");
}
