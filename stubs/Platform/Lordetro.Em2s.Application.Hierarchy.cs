// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace Lordetro.Em2s.Application.Hierarchy.
using System.Collections.ObjectModel;
using FendaVia.Em2s;
using FendaVia.Influx.Hierarchies;

namespace Lordetro.Em2s.Application.Hierarchy;

/// <summary>
/// Identifies one of the hierarchies (trees of nodes) shown to users.
/// </summary>
public class HierarchyDefinition
{
    /// <summary>
    /// Initializes a new instance of the <see cref="HierarchyDefinition"/> class.
    /// </summary>
    public HierarchyDefinition(string name)
    {
        Name = name;
    }

    /// <summary>
    /// Gets the hierarchy name.
    /// </summary>
    public string Name { get; }

    /// <inheritdoc />
    public override string ToString() => Name;
}

/// <summary>
/// The hierarchies every application defines.
/// </summary>
public static class DefaultHierarchyDefinitions
{
    /// <summary>
    /// Gets the workspace hierarchy, which shows the configured entities.
    /// </summary>
    public static HierarchyDefinition WorkspaceHierarchy { get; } = new HierarchyDefinition("Workspace");
}

/// <summary>
/// Registers the groups (labelled folders) entity types are shown in.
/// </summary>
public interface IHierarchyGroupProvider
{
    /// <summary>
    /// Registers <paramref name="type"/> in the group named <paramref name="name"/>.
    /// </summary>
    void RegisterGroup(LocalizableString name, Type type);
}

/// <summary>
/// In-memory <see cref="IHierarchyGroupProvider"/> that keeps its registrations.
/// </summary>
public class HierarchyGroupProvider : IHierarchyGroupProvider
{
    /// <summary>
    /// Gets the registered groups, as (group name, entity type) pairs in registration order.
    /// </summary>
    public Collection<KeyValuePair<LocalizableString, Type>> Groups { get; } = new Collection<KeyValuePair<LocalizableString, Type>>();

    /// <inheritdoc />
    public void RegisterGroup(LocalizableString name, Type type)
    {
        ArgumentNullException.ThrowIfNull(type);
        Groups.Add(new KeyValuePair<LocalizableString, Type>(name, type));
    }
}

/// <summary>
/// Builds the hierarchies and lets modules extend them.
/// </summary>
public interface IHierarchyService
{
    /// <summary>
    /// Registers an extender called each time the given hierarchy is built.
    /// </summary>
    void RegisterHierarchyExtender(HierarchyDefinition hierarchy, IHierarchyBuilderExtender extender);
}

/// <summary>
/// In-memory <see cref="IHierarchyService"/> that keeps its extenders per hierarchy.
/// </summary>
public class HierarchyService : IHierarchyService
{
    private readonly Dictionary<HierarchyDefinition, List<IHierarchyBuilderExtender>> extenders = new Dictionary<HierarchyDefinition, List<IHierarchyBuilderExtender>>();

    /// <inheritdoc />
    public void RegisterHierarchyExtender(HierarchyDefinition hierarchy, IHierarchyBuilderExtender extender)
    {
        ArgumentNullException.ThrowIfNull(hierarchy);
        ArgumentNullException.ThrowIfNull(extender);

        if (!extenders.TryGetValue(hierarchy, out var list))
        {
            list = new List<IHierarchyBuilderExtender>();
            extenders.Add(hierarchy, list);
        }

        list.Add(extender);
    }

    /// <summary>
    /// Gets the extenders registered for a hierarchy, in registration order.
    /// </summary>
    public IReadOnlyList<IHierarchyBuilderExtender> GetHierarchyExtenders(HierarchyDefinition hierarchy)
    {
        return extenders.TryGetValue(hierarchy, out var list) ? list : Array.Empty<IHierarchyBuilderExtender>();
    }

    /// <summary>
    /// Builds a hierarchy: its standard nodes, then what each registered extender adds, in registration order.
    /// </summary>
    public FendaVia.Influx.Hierarchies.Hierarchy BuildHierarchy(HierarchyDefinition hierarchy)
    {
        ArgumentNullException.ThrowIfNull(hierarchy);

        var result = new FendaVia.Influx.Hierarchies.Hierarchy(hierarchy);
        foreach (var extender in GetHierarchyExtenders(hierarchy))
        {
            extender.Extend(result);
        }

        return result;
    }
}
