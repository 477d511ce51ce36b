// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace Lordetro.Em2s.Configuration.Services.
using System.Collections.ObjectModel;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration.Services;
using FendaVia.Influx.Configuration.Service;

namespace Lordetro.Em2s.Configuration.Services;

/// <summary>
/// Context of an asset connector synchronization: the file the connector delivered.
/// </summary>
public class AssetConnectorContext
{
    /// <summary>
    /// Gets or sets the content of the file delivered by the asset connector.
    /// </summary>
    public byte[] AssetConnectorFileContent { get; set; }
}

/// <summary>
/// Outcome of an asset provider synchronization: the entities it added, updated and deleted, and its log.
/// </summary>
public class AssetProviderSynchronizationResult
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AssetProviderSynchronizationResult"/> class.
    /// </summary>
    public AssetProviderSynchronizationResult(
        IEnumerable<EntityBase> addedEntities,
        IEnumerable<EntityBase> updatedEntities,
        IEnumerable<EntityBase> deletedEntities,
        IEnumerable<AssetProviderSynchronizationLogEntry> logEntries)
    {
        AddedEntities = addedEntities.ToArray();
        UpdatedEntities = updatedEntities.ToArray();
        DeletedEntities = deletedEntities.ToArray();
        LogEntries = logEntries.ToArray();
    }

    /// <summary>
    /// Gets the added entities.
    /// </summary>
    public IReadOnlyList<EntityBase> AddedEntities { get; }

    /// <summary>
    /// Gets the updated entities.
    /// </summary>
    public IReadOnlyList<EntityBase> UpdatedEntities { get; }

    /// <summary>
    /// Gets the deleted entities.
    /// </summary>
    public IReadOnlyList<EntityBase> DeletedEntities { get; }

    /// <summary>
    /// Gets the log entries, in the order they were added.
    /// </summary>
    public IReadOnlyList<AssetProviderSynchronizationLogEntry> LogEntries { get; }
}

/// <summary>
/// One log entry of an asset provider synchronization.
/// </summary>
public class AssetProviderSynchronizationLogEntry
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AssetProviderSynchronizationLogEntry"/> class.
    /// </summary>
    public AssetProviderSynchronizationLogEntry(Severity severity, LocalizableString message)
    {
        Severity = severity;
        Message = message;
    }

    /// <summary>
    /// Gets the severity.
    /// </summary>
    public Severity Severity { get; }

    /// <summary>
    /// Gets the message.
    /// </summary>
    public LocalizableString Message { get; }
}

/// <summary>
/// Builds an <see cref="AssetProviderSynchronizationResult"/>.
/// </summary>
public class AssetProviderSynchronizationResultBuilder
{
    private readonly List<EntityBase> addedEntities = new List<EntityBase>();
    private readonly List<EntityBase> updatedEntities = new List<EntityBase>();
    private readonly List<EntityBase> deletedEntities = new List<EntityBase>();
    private readonly List<AssetProviderSynchronizationLogEntry> logEntries = new List<AssetProviderSynchronizationLogEntry>();

    private AssetProviderSynchronizationResultBuilder()
    {
    }

    /// <summary>
    /// Creates an empty builder.
    /// </summary>
    public static AssetProviderSynchronizationResultBuilder Create() => new AssetProviderSynchronizationResultBuilder();

    /// <summary>
    /// Adds a log entry.
    /// </summary>
    public AssetProviderSynchronizationResultBuilder AddLogEntry(Severity severity, LocalizableString message)
    {
        logEntries.Add(new AssetProviderSynchronizationLogEntry(severity, message));
        return this;
    }

    /// <summary>
    /// Records an added entity.
    /// </summary>
    public AssetProviderSynchronizationResultBuilder WithAddedEntity(EntityBase entity)
    {
        ArgumentNullException.ThrowIfNull(entity);
        addedEntities.Add(entity);
        return this;
    }

    /// <summary>
    /// Records added entities.
    /// </summary>
    public AssetProviderSynchronizationResultBuilder WithAddedEntities(IEnumerable<EntityBase> entities)
    {
        ArgumentNullException.ThrowIfNull(entities);
        addedEntities.AddRange(entities);
        return this;
    }

    /// <summary>
    /// Records an updated entity.
    /// </summary>
    public AssetProviderSynchronizationResultBuilder WithUpdatedEntity(EntityBase entity)
    {
        ArgumentNullException.ThrowIfNull(entity);
        updatedEntities.Add(entity);
        return this;
    }

    /// <summary>
    /// Records updated entities.
    /// </summary>
    public AssetProviderSynchronizationResultBuilder WithUpdatedEntities(IEnumerable<EntityBase> entities)
    {
        ArgumentNullException.ThrowIfNull(entities);
        updatedEntities.AddRange(entities);
        return this;
    }

    /// <summary>
    /// Records deleted entities.
    /// </summary>
    public AssetProviderSynchronizationResultBuilder WithDeletedEntities(IEnumerable<EntityBase> entities)
    {
        ArgumentNullException.ThrowIfNull(entities);
        deletedEntities.AddRange(entities);
        return this;
    }

    /// <summary>
    /// Builds the result from what was recorded.
    /// </summary>
    public AssetProviderSynchronizationResult Build() =>
        new AssetProviderSynchronizationResult(addedEntities, updatedEntities, deletedEntities, logEntries);
}

/// <summary>
/// The configuration application: gives access to the configuration versions.
/// </summary>
public interface IConfigurationApplication
{
    /// <summary>
    /// Gets the factory of configuration repositories.
    /// </summary>
    IConfigurationRepositoriesFactory RepositoriesFactory { get; }
}

/// <summary>
/// Creates configuration repositories.
/// </summary>
public interface IConfigurationRepositoriesFactory
{
    /// <summary>
    /// Creates a repository over the current configuration version.
    /// </summary>
    IConfigurationRepository CreateConfigurationRepositoryFromCurrentVersion();
}

/// <summary>
/// In-memory <see cref="IConfigurationApplication"/> with a single configuration version.
/// </summary>
public class ConfigurationApplication : IConfigurationApplication, IConfigurationRepositoriesFactory
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationApplication"/> class.
    /// </summary>
    public ConfigurationApplication(IConfigurationRepository currentVersion)
    {
        CurrentVersion = currentVersion;
    }

    /// <summary>
    /// Gets the repository of the current configuration version.
    /// </summary>
    public IConfigurationRepository CurrentVersion { get; }

    /// <inheritdoc />
    public IConfigurationRepositoriesFactory RepositoriesFactory => this;

    /// <inheritdoc />
    public IConfigurationRepository CreateConfigurationRepositoryFromCurrentVersion() => CurrentVersion;
}
