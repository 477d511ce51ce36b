// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;

namespace FendaVia.Influx;

/// <summary>
/// Core module of the Influx platform, which every Influx module depends on.
/// </summary>
public class InfluxCoreModule : InfluxModule
{
}

/// <summary>
/// Base class of an Influx module. The host calls its lifecycle in this order: runtime initialization
/// (<see cref="Initialize(RuntimeInitializationContext)"/>), entity initialization, setup, starting, started.
/// </summary>
public class InfluxModule
{
    /// <summary>
    /// Initializes the runtime part of the module (services, configuration, features).
    /// </summary>
    public void Initialize(RuntimeInitializationContext context)
    {
        OnInitialize(context);
    }

    /// <summary>
    /// Initializes the entity part of the module.
    /// </summary>
    public virtual void Initialize(EntityApplicationModuleInitializationContext context)
    {
    }

    /// <summary>
    /// Registers the module services, configurator features and hierarchy groupers.
    /// </summary>
    protected virtual void OnInitialize(RuntimeInitializationContext context)
    {
    }

    /// <summary>
    /// Sets up the configuration application components.
    /// </summary>
    public virtual void Setup(FendaVia.Em2s.Configuration.ConfigurationApplicationModuleSetup setup)
    {
    }

    /// <summary>
    /// Sets up the execution application components.
    /// </summary>
    public virtual void Setup(FendaVia.Em2s.Execution.ExecutionApplicationModuleSetup setup)
    {
    }

    /// <summary>
    /// Called once the execution application has started.
    /// </summary>
    public virtual void Started(IExecutionApplicationModuleStartedContext context)
    {
    }

    /// <summary>
    /// Called while the execution application starts, once its entity store is loaded.
    /// </summary>
    public virtual void Starting(IExecutionApplicationModuleStartingContext context)
    {
    }
}
