// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace Lordetro.Em2s.Hierarchy.
using System.Collections.ObjectModel;
using FendaVia.Em2s;
using FendaVia.Em2s.Metadata;
using FendaVia.Influx.Configuration;
using Lordetro.Em2s.Configuration.Services;

namespace Lordetro.Em2s.Hierarchy;

/// <summary>
/// <see cref="IConfigurationImportContext"/> over the current configuration version that records the changes of the import.
/// </summary>
public class ImportContext : IConfigurationImportContext
{
    private readonly List<EntityBase> entities;
    private readonly List<EntityBase> addedEntities = new List<EntityBase>();
    private readonly List<EntityBase> updatedEntities = new List<EntityBase>();
    private readonly List<EntityBase> deletedEntities = new List<EntityBase>();
    private string workingDirectory;

    /// <summary>
    /// Initializes a new instance of the <see cref="ImportContext"/> class over the current configuration
    /// version of <paramref name="configurationApplication"/>.
    /// </summary>
    public ImportContext(IConfigurationApplication configurationApplication)
    {
        ArgumentNullException.ThrowIfNull(configurationApplication);

        var repository = configurationApplication.RepositoriesFactory.CreateConfigurationRepositoryFromCurrentVersion();
        entities = repository.Get(new ObjectCriteria()).OfType<EntityBase>().ToList();
    }

    /// <inheritdoc />
    public EntityBase[] AllEntities => entities.ToArray();

    /// <summary>
    /// Gets a new temporary directory, created on first use.
    /// </summary>
    public string WorkingDirectory => workingDirectory ??= Directory.CreateTempSubdirectory("influx-import-").FullName;

    /// <summary>
    /// Gets the messages reported by the import, in order.
    /// </summary>
    public Collection<string> Messages { get; } = new Collection<string>();

    /// <inheritdoc />
    public void AddEntity(EntityBase entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        if (!entities.Contains(entity))
        {
            entities.Add(entity);
        }

        if (!addedEntities.Contains(entity))
        {
            addedEntities.Add(entity);
        }
    }

    /// <summary>
    /// Marks an entity as updated; an entity added by this import stays only in the added entities.
    /// </summary>
    public void UpdateEntity(EntityBase entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        if (!addedEntities.Contains(entity) && !updatedEntities.Contains(entity))
        {
            updatedEntities.Add(entity);
        }
    }

    /// <summary>
    /// Deletes an entity; an entity added by this import is simply forgotten.
    /// </summary>
    public void DeleteEntity(EntityBase entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        entities.Remove(entity);
        updatedEntities.Remove(entity);
        if (!addedEntities.Remove(entity) && !deletedEntities.Contains(entity))
        {
            deletedEntities.Add(entity);
        }
    }

    /// <inheritdoc />
    public void ReportMessage(string message)
    {
        Messages.Add(message);
    }

    /// <summary>
    /// Gets the entities added by the import.
    /// </summary>
    public EntityBase[] GetAddedEntities() => addedEntities.ToArray();

    /// <summary>
    /// Gets the entities updated by the import.
    /// </summary>
    public EntityBase[] GetUpdatedEntities() => updatedEntities.ToArray();

    /// <summary>
    /// Gets the entities deleted by the import.
    /// </summary>
    public EntityBase[] GetDeletedEntities() => deletedEntities.ToArray();
}

/// <summary>
/// A period given as a count of calendar units, e.g. 5 minutes.
/// </summary>
public class PeriodSpan
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PeriodSpan"/> class.
    /// </summary>
    public PeriodSpan(int value, PeriodSpanUnit unit)
    {
        Value = value;
        Unit = unit;
    }

    /// <summary>
    /// Gets the count of units.
    /// </summary>
    public int Value { get; }

    /// <summary>
    /// Gets the unit.
    /// </summary>
    public PeriodSpanUnit Unit { get; }

    /// <summary>
    /// Gets or sets the offset of the runs within each period (e.g. 2 minutes to run at 00:02, 00:07... every 5 minutes).
    /// </summary>
    public TimeSpan Offset { get; set; }

    /// <summary>
    /// Gets the period as a time span.
    /// </summary>
    public TimeSpan TimeSpan => Unit switch
    {
        PeriodSpanUnit.Second => TimeSpan.FromSeconds(Value),
        PeriodSpanUnit.Minute => TimeSpan.FromMinutes(Value),
        PeriodSpanUnit.Hour => TimeSpan.FromHours(Value),
        PeriodSpanUnit.Day => TimeSpan.FromDays(Value),
        _ => throw new NotSupportedException("Unknown period unit " + Unit + "."),
    };

    /// <inheritdoc />
    public override string ToString() => Value + " " + Unit;
}

/// <summary>
/// Unit of a <see cref="PeriodSpan"/>.
/// </summary>
public enum PeriodSpanUnit
{
    /// <summary>
    /// Second.
    /// </summary>
    Second,

    /// <summary>
    /// Minute.
    /// </summary>
    Minute,

    /// <summary>
    /// Hour.
    /// </summary>
    Hour,

    /// <summary>
    /// Day.
    /// </summary>
    Day,

    /// <summary>
    /// Same as <see cref="Minute"/>.
    /// </summary>
    Minutes = Minute,
}
