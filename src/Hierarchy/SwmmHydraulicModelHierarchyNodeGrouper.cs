/*
 * Lists the entity types of the hydraulic model that the base grouper turns into folders, in the
 * order the folders appear. Each folder's title comes from a resource key in SwmmResources.
 */
namespace FendaVia.Influx.Swmm.Hierarchy;

using FendaVia.Influx.Swmm.Entities;

/// <summary>
/// Provides groupping registrations for Swmm hydraulic model hierarchy.
/// </summary>
public class SwmmHydraulicModelHierarchyNodeGrouper : SwmmModelHierarchyNodeGrouper
{
    /// <summary>
    /// Each entry pairs an entity type with the nameof of a SwmmResources property, so renaming
    /// that property also renames the key here. A type that matches no child yields no folder.
    /// Group does not remove children once they are placed, so a child whose entity is an instance
    /// of several listed types shows up in each of those folders. Subcatchment and Pollutant are
    /// also registered by the hydrologic grouper.
    /// </summary>
    internal override GroupHierarchyRegistration[] GetGroups() =>
        ((IEnumerable<GroupHierarchyRegistration>)[                 // DO NOT delete "(IEnumerable<GroupHierarchyRegistration>)" cast, as this force compiler to use IEnumerable.Concat extension rather than IQueryable.Concat extension
            new(typeof(NodeSwmm), nameof(SwmmResources.Nodes)),
            new(typeof(Outlet), nameof(SwmmResources.Outlet)),
            new(typeof(SwmmWeir), nameof(SwmmResources.Weir)),
            new(typeof(Pump), nameof(SwmmResources.Pump)),
            new(typeof(Raingage), nameof(SwmmResources.Raingage)),
            new(typeof(Orifice), nameof(SwmmResources.Orifice)),
            new(typeof(XSection), nameof(SwmmResources.XSection)),
            new(typeof(Transect), nameof(SwmmResources.Transect)),
            new(typeof(Conduit), nameof(SwmmResources.Conduit)),
            new(typeof(SwmmScalarInput), nameof(SwmmResources.Inputs)),
            new(typeof(RuleLocal), nameof(SwmmResources.RuleLocal)),
            new(typeof(RulePumpGroup), nameof(SwmmResources.RulePumpGroup)),
            new(typeof(OutletRule), nameof(SwmmResources.OutletRule)),
            new(typeof(WeirRule), nameof(SwmmResources.WeirRule)),
            new(typeof(PumpRule), nameof(SwmmResources.PumpRule)),
            new(typeof(OrificeRule), nameof(SwmmResources.OrificeRule)),
            new(typeof(Pattern), nameof(SwmmResources.Pattern)),
            new(typeof(Curve), nameof(SwmmResources.Curve)),
            new(typeof(PumpGroup), nameof(SwmmResources.PumpGroup)),
            new(typeof(Subcatchment), nameof(SwmmResources.Subcatchment)),
            new(typeof(Pollutant), nameof(SwmmResources.Pollutant)),
    ]).ToArray();
}
