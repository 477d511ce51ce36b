/*
 * Pairs an entity type with the resource key that names its hierarchy folder.
 */
namespace FendaVia.Influx.Swmm.Hierarchy;

internal class GroupHierarchyRegistration
{
    public GroupHierarchyRegistration(Type entityType, string name)
    {
        EntityType = entityType;
        Name = name;
    }

    public Type EntityType { get; }
    public string Name { get; }
}
