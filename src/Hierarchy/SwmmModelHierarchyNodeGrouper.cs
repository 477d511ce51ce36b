/*
 * Sorts a hierarchy node's children into resource-named folders, one for each registration a
 * subclass returns from GetGroups. Group walks the registrations in order, and BuildChildNode
 * keeps the entity children that are instances of the registered type. Folders with no matches are
 * dropped.
 */
namespace FendaVia.Influx.Swmm.Hierarchy;

using FendaVia.Em2s;
using FendaVia.Em2s.Extensions;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Influx.Em2sExtensions.Hierarchies;


public abstract class SwmmModelHierarchyNodeGrouper : IHierarchyEntityChildrenGrouper
{
    internal abstract GroupHierarchyRegistration[] GetGroups();

    public IEnumerable<HierarchyNode> Group(IEnumerable<HierarchyNode> children) =>
        GetGroups()
            .SelectNonNull(registration => BuildChildNode(children, registration.EntityType, GetLocalizableString(registration.Name)))
            .ToArray();

    protected HierarchyNode? BuildChildNode(IEnumerable<HierarchyNode> nodes, Type entityType, LocalizableString folderName)
    {
        var selectedNodes = nodes
            .Where(node => node is EntityHierarchyNode item && entityType.IsInstanceOfType(item.Entity))
            .ToArray();

        // Returning null lets SelectNonNull in Group skip this folder. Children that are not
        // entity nodes never land in any folder.
        return selectedNodes.Any()
            ? new HierarchyNode(folderName, selectedNodes)
            : default;
    }

    private LocalizableString GetLocalizableString(string name) =>
        LocalizableString.FromResource(typeof(SwmmResources), name);
}
