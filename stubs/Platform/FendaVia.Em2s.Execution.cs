// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Em2s.Execution.
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Lets a module register the components of the execution application.
/// </summary>
public class ExecutionApplicationModuleSetup
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ExecutionApplicationModuleSetup"/> class.
    /// </summary>
    public ExecutionApplicationModuleSetup(IServiceCollection services)
    {
        Services = services;
    }

    /// <summary>
    /// Gets the service collection of the execution application.
    /// </summary>
    public IServiceCollection Services { get; }

    /// <summary>
    /// Registers a service with one instance per entity store (a service scope is opened per store).
    /// </summary>
    public void RegisterEntityStoreService<TService, TImplementation>()
        where TService : class
        where TImplementation : class, TService
    {
        Services.AddScoped<TService, TImplementation>();
    }
}

/// <summary>
/// The entities loaded in the execution application.
/// </summary>
public interface IEntityStore
{
    /// <summary>
    /// Gets every entity of type <typeparamref name="T"/>.
    /// </summary>
    IEnumerable<T> GetEntities<T>();

    /// <summary>
    /// Gets the direct children of type <typeparamref name="T"/> of <paramref name="parent"/>.
    /// </summary>
    IEnumerable<T> GetChildren<T>(IEntityBase parent);
}

/// <summary>
/// In-memory <see cref="IEntityStore"/> over a list of entities.
/// </summary>
public class EntityStore : IEntityStore
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EntityStore"/> class.
    /// </summary>
    public EntityStore(IEnumerable<IEntityBase> entities = null)
    {
        Entities = entities?.ToList() ?? new List<IEntityBase>();
    }

    /// <summary>
    /// Gets the entities of the store.
    /// </summary>
    public List<IEntityBase> Entities { get; }

    /// <inheritdoc />
    public IEnumerable<T> GetEntities<T>()
    {
        return Entities.OfType<T>().ToArray();
    }

    /// <inheritdoc />
    public IEnumerable<T> GetChildren<T>(IEntityBase parent)
    {
        ArgumentNullException.ThrowIfNull(parent);

        return Entities.Where(e => e.ParentId == parent.Id).OfType<T>().ToArray();
    }
}

/// <summary>
/// Context given to modules once the execution application has started.
/// </summary>
public interface IExecutionApplicationModuleStartedContext
{
    /// <summary>
    /// Gets the entity store of the execution application.
    /// </summary>
    IEntityStore EntityStore { get; }

    /// <summary>
    /// Gets a service of the execution application; null when it is not registered.
    /// </summary>
    T GetService<T>();
}

/// <summary>
/// Context given to modules while the execution application starts.
/// </summary>
public interface IExecutionApplicationModuleStartingContext
{
    /// <summary>
    /// Gets the entity store of the execution application.
    /// </summary>
    IEntityStore EntityStore { get; }

    /// <summary>
    /// Gets a service of the execution application; null when it is not registered.
    /// </summary>
    T GetService<T>();
}

/// <summary>
/// Starting and started context over an entity store and a service provider.
/// </summary>
public class ExecutionApplicationModuleContext : IExecutionApplicationModuleStartingContext, IExecutionApplicationModuleStartedContext
{
    private readonly IServiceProvider serviceProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="ExecutionApplicationModuleContext"/> class.
    /// </summary>
    public ExecutionApplicationModuleContext(IEntityStore entityStore, IServiceProvider serviceProvider)
    {
        EntityStore = entityStore;
        this.serviceProvider = serviceProvider;
    }

    /// <inheritdoc />
    public IEntityStore EntityStore { get; }

    /// <inheritdoc />
    public T GetService<T>()
    {
        return serviceProvider.GetService<T>();
    }
}
