// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.Hierarchies.
using FendaVia.Em2s;
using Lordetro.Em2s.Application.Hierarchy;

namespace FendaVia.Influx.Hierarchies;

/// <summary>
/// A built hierarchy: the root node, whose nodes with a well-known identifier can be found. It starts with the
/// standard models node (<see cref="StandardNodes.ModelsNodeId"/>).
/// </summary>
public class Hierarchy : HierarchyNode
{
    private readonly Dictionary<string, HierarchyNode> nodes = new Dictionary<string, HierarchyNode>(StringComparer.Ordinal);

    /// <summary>
    /// Initializes a new instance of the <see cref="Hierarchy"/> class.
    /// </summary>
    public Hierarchy(HierarchyDefinition definition)
        : base(LocalizableString.FromString(definition?.Name))
    {
        Definition = definition;

        var modelsNode = new HierarchyNode(LocalizableString.FromString(StandardNodes.ModelsNodeId));
        AddChild(modelsNode);
        RegisterNode(StandardNodes.ModelsNodeId, modelsNode);
    }

    /// <summary>
    /// Gets the definition this hierarchy was built for.
    /// </summary>
    public HierarchyDefinition Definition { get; }

    /// <summary>
    /// Gives <paramref name="node"/> the well-known identifier <paramref name="nodeId"/>.
    /// </summary>
    public void RegisterNode(string nodeId, HierarchyNode node)
    {
        ArgumentNullException.ThrowIfNull(node);
        nodes[nodeId] = node;
    }

    /// <summary>
    /// Finds the node with the given well-known identifier; null when there is none.
    /// </summary>
    public HierarchyNode Find(string nodeId)
    {
        return nodes.TryGetValue(nodeId, out var node) ? node : null;
    }
}

/// <summary>
/// Extends a hierarchy when it is built.
/// </summary>
public interface IHierarchyBuilderExtender
{
    /// <summary>
    /// Adds nodes to <paramref name="hierarchy"/>.
    /// </summary>
    void Extend(Hierarchy hierarchy);
}

/// <summary>
/// Well-known node identifiers of the standard hierarchies.
/// </summary>
public static class StandardNodes
{
    /// <summary>
    /// Identifier of the node that holds the models.
    /// </summary>
    public const string ModelsNodeId = "Models";
}
