// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.Module.
using System.Collections.ObjectModel;
using System.Reflection;
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;
using FendaVia.Influx.Entities.Models;
using Lordetro.Em2s.Configuration.Services.ConfigurationTree;

namespace FendaVia.Influx.Module;

/// <summary>
/// Options of the configurator feature: the object types the configurator edits and the builders of its forms and tree.
/// </summary>
public class ConfiguratorFeatureOptions
{
    /// <summary>
    /// Gets the object types registered for the configurator, in registration order, each once.
    /// </summary>
    public Collection<Type> ObjectTypes { get; } = new Collection<Type>();

    /// <summary>
    /// Gets the registered form metadata builder types.
    /// </summary>
    public Collection<Type> FormMetadataBuilderTypes { get; } = new Collection<Type>();

    /// <summary>
    /// Gets the registered configuration tree builder types.
    /// </summary>
    public Collection<Type> TreeBuilderTypes { get; } = new Collection<Type>();
}

/// <summary>
/// Extension methods that configure the configurator feature.
/// </summary>
public static class Em2sConfiguratorFeatureOptionsExtensions
{
    /// <summary>
    /// Configures the configurator feature.
    /// </summary>
    public static RuntimeFeatures Configurator(this RuntimeFeatures features, Action<ConfiguratorFeatureOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(features);
        ArgumentNullException.ThrowIfNull(configure);

        configure(features.GetOrAdd<ConfiguratorFeatureOptions>());
        return features;
    }

    /// <summary>
    /// Registers every concrete entity type of <paramref name="assembly"/>.
    /// </summary>
    public static ConfiguratorFeatureOptions RegisterObjectEntitiesFromAssembly(this ConfiguratorFeatureOptions options, Assembly assembly)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(assembly);

        foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(IEntityBase).IsAssignableFrom(t)))
        {
            AddObjectType(options, type);
        }

        return options;
    }

    /// <summary>
    /// Registers the object type <typeparamref name="T"/>.
    /// </summary>
    public static ConfiguratorFeatureOptions RegisterObject<T>(this ConfiguratorFeatureOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);

        AddObjectType(options, typeof(T));
        return options;
    }

    /// <summary>
    /// Registers a builder of form metadata.
    /// </summary>
    public static ConfiguratorFeatureOptions RegisterConfiguratorFormMetadataBuilder<T>(this ConfiguratorFeatureOptions options)
        where T : IFormMetadataBuilder, new()
    {
        ArgumentNullException.ThrowIfNull(options);

        options.FormMetadataBuilderTypes.Add(typeof(T));
        return options;
    }

    /// <summary>
    /// Registers a builder of the configuration tree.
    /// </summary>
    public static ConfiguratorFeatureOptions RegisterConfiguratorTreeBuilder<T>(this ConfiguratorFeatureOptions options)
        where T : IConfigurationTreeServiceBuilder, new()
    {
        ArgumentNullException.ThrowIfNull(options);

        options.TreeBuilderTypes.Add(typeof(T));
        return options;
    }

    private static void AddObjectType(ConfiguratorFeatureOptions options, Type type)
    {
        if (!options.ObjectTypes.Contains(type))
        {
            options.ObjectTypes.Add(type);
        }
    }
}
