// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace Lordetro.Em2s.Configuration.Services.ConfigurationTree.
using System.Collections.ObjectModel;
using FendaVia.Em2s;

namespace Lordetro.Em2s.Configuration.Services.ConfigurationTree;

/// <summary>
/// A node of the configurator tree: a folder, or a container of entities of given types.
/// </summary>
public class ConfigurationTreeNode
{
    /// <summary>
    /// Gets or sets the node identifier.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    /// <summary>
    /// Gets or sets the node name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the name shown to users.
    /// </summary>
    public LocalizableString DisplayName { get; set; }

    /// <summary>
    /// Gets the types of the entities the node holds; empty for a plain folder.
    /// </summary>
    public Collection<Type> EntityTypes { get; } = new Collection<Type>();

    /// <summary>
    /// Gets or sets a value indicating whether the entities are shown nested under their parents (true) or side by side (false).
    /// </summary>
    public bool HierarchicalMode { get; set; } = true;

    /// <summary>
    /// Gets or sets the identifier of the parent node; null for a root node.
    /// </summary>
    public string ParentId { get; set; }

    /// <summary>
    /// Gets the child nodes.
    /// </summary>
    public Collection<ConfigurationTreeNode> Children { get; } = new Collection<ConfigurationTreeNode>();
}

/// <summary>
/// Creates container nodes of the configurator tree.
/// </summary>
public static class EntityContainerNode
{
    /// <summary>
    /// Starts a container node that holds entities of type <typeparamref name="T"/>.
    /// </summary>
    public static EntityContainerNodeBuilder Create<T>() => new EntityContainerNodeBuilder(typeof(T));
}

/// <summary>
/// Fluent builder of a container node.
/// </summary>
public class EntityContainerNodeBuilder
{
    private readonly ConfigurationTreeNode node = new ConfigurationTreeNode();

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityContainerNodeBuilder"/> class.
    /// </summary>
    public EntityContainerNodeBuilder(Type entityType)
    {
        WithEntityType(entityType);
    }

    /// <summary>
    /// Adds a type of entities the node holds.
    /// </summary>
    public EntityContainerNodeBuilder WithEntityType(Type entityType)
    {
        ArgumentNullException.ThrowIfNull(entityType);
        if (!node.EntityTypes.Contains(entityType))
        {
            node.EntityTypes.Add(entityType);
        }

        return this;
    }

    /// <summary>
    /// Sets whether the entities are shown nested under their parents.
    /// </summary>
    public EntityContainerNodeBuilder WithHierarchicalMode(bool hierarchicalMode)
    {
        node.HierarchicalMode = hierarchicalMode;
        return this;
    }

    /// <summary>
    /// Sets the name shown to users.
    /// </summary>
    public EntityContainerNodeBuilder WithDisplayName(LocalizableString displayName)
    {
        node.DisplayName = displayName;
        return this;
    }

    /// <summary>
    /// Sets the node name.
    /// </summary>
    public EntityContainerNodeBuilder WithName(string name)
    {
        node.Name = name;
        return this;
    }

    /// <summary>
    /// Gets the built node.
    /// </summary>
    public ConfigurationTreeNode Build() => node;
}

/// <summary>
/// The children shown under the entities of one type, each directly or in a labelled folder.
/// </summary>
public class ConfigurationTypeHierarchy
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationTypeHierarchy"/> class.
    /// </summary>
    public ConfigurationTypeHierarchy(Type entityType)
    {
        EntityType = entityType;
    }

    /// <summary>
    /// Gets the type of the parent entities.
    /// </summary>
    public Type EntityType { get; }

    /// <summary>
    /// Gets the child types, in order, with their folder name (null when shown directly).
    /// </summary>
    public Collection<KeyValuePair<Type, LocalizableString>> Children { get; } = new Collection<KeyValuePair<Type, LocalizableString>>();

    /// <summary>
    /// Shows the children of type <typeparamref name="TChild"/> in a folder named <paramref name="folderName"/>.
    /// </summary>
    public ConfigurationTypeHierarchy AddChildInHierarchyAsFolder<TChild>(LocalizableString folderName)
    {
        Children.Add(new KeyValuePair<Type, LocalizableString>(typeof(TChild), folderName));
        return this;
    }

    /// <summary>
    /// Shows the children of type <paramref name="childType"/> directly under their parent.
    /// </summary>
    public ConfigurationTypeHierarchy AddChildInHierarchy(Type childType)
    {
        ArgumentNullException.ThrowIfNull(childType);
        Children.Add(new KeyValuePair<Type, LocalizableString>(childType, null));
        return this;
    }
}

/// <summary>
/// The configurator tree that modules add their nodes to.
/// </summary>
public interface IConfigurationTreeService
{
    /// <summary>
    /// Gets the standard node that holds the models.
    /// </summary>
    ConfigurationTreeNode GetModelsNode();

    /// <summary>
    /// Adds <paramref name="node"/> under the node with identifier <paramref name="parentId"/>.
    /// </summary>
    void AddNode(ConfigurationTreeNode node, string parentId);

    /// <summary>
    /// Gets the hierarchy of the children shown under entities of type <typeparamref name="T"/>.
    /// </summary>
    ConfigurationTypeHierarchy HierarchyForType<T>();
}

/// <summary>
/// Adds the nodes of a module to the configurator tree.
/// </summary>
public interface IConfigurationTreeServiceBuilder
{
    /// <summary>
    /// Adds the module nodes to <paramref name="treeService"/>.
    /// </summary>
    void Configure(IConfigurationTreeService treeService);
}

/// <summary>
/// In-memory <see cref="IConfigurationTreeService"/> that keeps what it is given.
/// </summary>
public class ConfigurationTreeService : IConfigurationTreeService
{
    /// <summary>
    /// Identifier of the standard models node.
    /// </summary>
    public const string ModelsNodeId = "Models";

    private readonly ConfigurationTreeNode modelsNode = new ConfigurationTreeNode { Id = ModelsNodeId, Name = ModelsNodeId };
    private readonly Dictionary<string, ConfigurationTreeNode> nodes = new Dictionary<string, ConfigurationTreeNode>(StringComparer.Ordinal);
    private readonly Dictionary<Type, ConfigurationTypeHierarchy> typeHierarchies = new Dictionary<Type, ConfigurationTypeHierarchy>();

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationTreeService"/> class.
    /// </summary>
    public ConfigurationTreeService()
    {
        nodes.Add(modelsNode.Id, modelsNode);
    }

    /// <summary>
    /// Gets the type hierarchies, by parent entity type.
    /// </summary>
    public IReadOnlyDictionary<Type, ConfigurationTypeHierarchy> TypeHierarchies => typeHierarchies;

    /// <inheritdoc />
    public ConfigurationTreeNode GetModelsNode() => modelsNode;

    /// <inheritdoc />
    public void AddNode(ConfigurationTreeNode node, string parentId)
    {
        ArgumentNullException.ThrowIfNull(node);
        if (!nodes.TryGetValue(parentId ?? string.Empty, out var parent))
        {
            throw new ArgumentException("No node has the identifier '" + parentId + "'.", nameof(parentId));
        }

        if (nodes.ContainsKey(node.Id))
        {
            throw new ArgumentException("A node with the identifier '" + node.Id + "' already exists.", nameof(node));
        }

        node.ParentId = parent.Id;
        parent.Children.Add(node);
        nodes.Add(node.Id, node);
    }

    /// <inheritdoc />
    public ConfigurationTypeHierarchy HierarchyForType<T>()
    {
        if (!typeHierarchies.TryGetValue(typeof(T), out var hierarchy))
        {
            hierarchy = new ConfigurationTypeHierarchy(typeof(T));
            typeHierarchies.Add(typeof(T), hierarchy);
        }

        return hierarchy;
    }
}
