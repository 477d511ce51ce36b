// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Em2s.Runtime.
using System.Collections.ObjectModel;
using FendaVia.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Hierarchy;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Runtime;

/// <summary>
/// Context given to a module when the runtime initializes it: services to register, configuration to read,
/// optional features to configure, and hierarchy groupers.
/// </summary>
public class RuntimeInitializationContext
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RuntimeInitializationContext"/> class.
    /// </summary>
    public RuntimeInitializationContext(IServiceCollection services, IConfiguration configuration)
    {
        Services = services;
        Configuration = configuration;
        Features = new RuntimeFeatures();
        EntityHierarchyNodeGroupers = new Collection<EntityHierarchyNodeGrouperRegistration>();
    }

    /// <summary>
    /// Gets the service collection the module registers its services in.
    /// </summary>
    public IServiceCollection Services { get; }

    /// <summary>
    /// Gets the runtime configuration.
    /// </summary>
    public IConfiguration Configuration { get; }

    /// <summary>
    /// Gets the optional features, configured through extension methods.
    /// </summary>
    public RuntimeFeatures Features { get; }

    /// <summary>
    /// Gets the registered entity hierarchy node groupers.
    /// </summary>
    public Collection<EntityHierarchyNodeGrouperRegistration> EntityHierarchyNodeGroupers { get; }

    /// <summary>
    /// Registers a grouper that sorts the children of entities of type <typeparamref name="TEntity"/> in the given hierarchy.
    /// </summary>
    public void RegisterEntityHierarchyNodeGrouper<TEntity, TGrouper>(HierarchyDefinition hierarchy)
        where TGrouper : IHierarchyEntityChildrenGrouper
    {
        EntityHierarchyNodeGroupers.Add(new EntityHierarchyNodeGrouperRegistration(typeof(TEntity), typeof(TGrouper), hierarchy));
    }
}

/// <summary>
/// Optional runtime features, one instance per feature type.
/// </summary>
public class RuntimeFeatures
{
    private readonly Dictionary<Type, object> features = new Dictionary<Type, object>();

    /// <summary>
    /// Gets the feature of type <typeparamref name="T"/>, or null when it was never configured.
    /// </summary>
    public T Get<T>() where T : class
    {
        return features.TryGetValue(typeof(T), out var feature) ? (T)feature : null;
    }

    /// <summary>
    /// Gets the feature of type <typeparamref name="T"/>, creating it on first use.
    /// </summary>
    public T GetOrAdd<T>() where T : class, new()
    {
        if (!features.TryGetValue(typeof(T), out var feature))
        {
            feature = new T();
            features.Add(typeof(T), feature);
        }

        return (T)feature;
    }
}

/// <summary>
/// An entity hierarchy node grouper registration.
/// </summary>
public class EntityHierarchyNodeGrouperRegistration
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EntityHierarchyNodeGrouperRegistration"/> class.
    /// </summary>
    public EntityHierarchyNodeGrouperRegistration(Type entityType, Type grouperType, HierarchyDefinition hierarchy)
    {
        EntityType = entityType;
        GrouperType = grouperType;
        Hierarchy = hierarchy;
    }

    /// <summary>
    /// Gets the type of the entities whose children are grouped.
    /// </summary>
    public Type EntityType { get; }

    /// <summary>
    /// Gets the grouper type.
    /// </summary>
    public Type GrouperType { get; }

    /// <summary>
    /// Gets the hierarchy the grouper applies to.
    /// </summary>
    public HierarchyDefinition Hierarchy { get; }
}
