// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace Lordetro.Em2s.Application.BuildingBlocks.Modularity.
using System.Collections.Concurrent;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Model.Hydraulic;

namespace Lordetro.Em2s.Application.BuildingBlocks.Modularity;

/// <summary>
/// Context given to a module when the entity application initializes it.
/// </summary>
public class EntityApplicationModuleInitializationContext
{
}

/// <summary>
/// Registrations made while the entity application initializes its modules.
/// </summary>
public static class EntityApplicationModuleInitializationContextExtension
{
    private static readonly ConcurrentDictionary<string, Type> importServices = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets the registered import services, by name.
    /// </summary>
    public static IReadOnlyDictionary<string, Type> ImportServices => importServices;

    /// <summary>
    /// Registers the import service <typeparamref name="T"/> under <paramref name="name"/>; a later registration
    /// under the same name replaces it.
    /// </summary>
    public static void RegisterImportService<T>(string name)
        where T : IConfigurationImport
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        importServices[name] = typeof(T);
    }
}

/// <summary>
/// Gives the run service of each hydraulic model type.
/// </summary>
public interface IHydraulicModelRunServiceFactory
{
    /// <summary>
    /// Registers the run service of the models of exactly type <paramref name="modelType"/>.
    /// </summary>
    void Register(Type modelType, IHydraulicModelRunService service);

    /// <summary>
    /// Gets the run service registered for exactly <paramref name="modelType"/>; null when there is none.
    /// </summary>
    IHydraulicModelRunService GetRunService(Type modelType);
}

/// <summary>
/// In-memory <see cref="IHydraulicModelRunServiceFactory"/>.
/// </summary>
public class HydraulicModelRunServiceFactory : IHydraulicModelRunServiceFactory
{
    private readonly ConcurrentDictionary<Type, IHydraulicModelRunService> services = new ConcurrentDictionary<Type, IHydraulicModelRunService>();

    /// <inheritdoc />
    public void Register(Type modelType, IHydraulicModelRunService service)
    {
        ArgumentNullException.ThrowIfNull(modelType);
        ArgumentNullException.ThrowIfNull(service);
        services[modelType] = service;
    }

    /// <inheritdoc />
    public IHydraulicModelRunService GetRunService(Type modelType)
    {
        ArgumentNullException.ThrowIfNull(modelType);
        return services.TryGetValue(modelType, out var service) ? service : null;
    }
}

/// <summary>
/// Declares a module the decorated module depends on; the host starts dependencies first.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ModuleDependencyAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ModuleDependencyAttribute"/> class.
    /// </summary>
    public ModuleDependencyAttribute(Type moduleType)
    {
        ModuleType = moduleType;
    }

    /// <summary>
    /// Gets the type of the module depended on.
    /// </summary>
    public Type ModuleType { get; }
}

/// <summary>
/// Names the modules that have a client part.
/// </summary>
public static class ModuleRegistrationMediator
{
    private static readonly ConcurrentDictionary<string, byte> clientModuleNames = new ConcurrentDictionary<string, byte>(StringComparer.Ordinal);

    /// <summary>
    /// Registers the name of a module that has a client part.
    /// </summary>
    public static void RegisterClientModuleName(string moduleName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(moduleName);
        clientModuleNames[moduleName] = 0;
    }
}
