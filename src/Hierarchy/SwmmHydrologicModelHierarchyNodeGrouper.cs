namespace FendaVia.Influx.Swmm.Hierarchy;

using FendaVia.Influx.Entities;
using FendaVia.Influx.Swmm.Entities;

/// <summary>
/// Provides groupping registrations for Swmm hydrologic model hierarchy.
/// </summary>
public class SwmmHydrologicModelHierarchyNodeGrouper : SwmmModelHierarchyNodeGrouper
{
    internal override GroupHierarchyRegistration[] GetGroups() =>
        ((IEnumerable<GroupHierarchyRegistration>)[                 // DO NOT delete "(IEnumerable<GroupHierarchyRegistration>)" cast, as this force compiler to use IEnumerable.Concat extension rather than IQueryable.Concat extension
            new(typeof(Subcatchment), nameof(SwmmResources.Subcatchment)),
            new(typeof(HydrologyModelOutput), nameof(SwmmResources.Outputs)),
            new(typeof(Pollutant), nameof(SwmmResources.Pollutant)),
        ]).ToArray();
}
