// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Em2s.Hierarchies.
using FendaVia.Em2s;

namespace FendaVia.Em2s.Hierarchies;

/// <summary>
/// Groups the child nodes of an entity node into folders.
/// </summary>
public interface IHierarchyEntityChildrenGrouper
{
    /// <summary>
    /// Returns the nodes that replace <paramref name="children"/> under the entity node.
    /// </summary>
    IEnumerable<HierarchyNode> Group(IEnumerable<HierarchyNode> children);
}
