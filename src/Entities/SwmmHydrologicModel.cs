/*
 * Holds the persisted settings of a hydrologic model that SwmmTask runs: the scheduling period,
 * the report, wet and dry steps, the initialization and forecast windows, and the pollution and
 * snow options. Online runs, offline runs and default run options each build a fresh SwmmTask over
 * this instance. On save, the model gives each child catchment the wash-off, build-up and
 * snow-depth series that the current settings call for, and it deletes attached mappings that are
 * no longer confirmed. Validation checks the rainfall model's time step and that each model output
 * name matches a sub-catchment in the rainfall model and in the catchment.
 */
namespace FendaVia.Influx.Swmm.Entities;

#region using...

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Core.Validation;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Influx.Execution;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.TimeSeries;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Hierarchy;
using FendaVia.Influx.Configuration.Service;

#endregion

#region Resources

[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SwmmHydrologicModel))]
#endregion

[DataContract(Namespace = "http://schemas.vendor.example/influx/swmm/1.0.0")]
public class SwmmHydrologicModel : HydrologyModel, ISwmmModel
{
    #region Constants & Fields...

    /// <summary>
    /// Model creator unique identifier.
    /// </summary>
    public const string SwmmHydrologicModelCreator = nameof(SwmmHydrologicModel);

    /// <summary>
    /// Tag of the per-catchment snow-depth series. GetSnowDepthSerie reads it, and
    /// CompleteSnowOutput creates and prunes by exact, case-sensitive equality, so all of them
    /// depend on this one text.
    /// </summary>
    const string SnowDepthTag = "SNOWDEPTH";

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="SwmmHydrologicModel"/> class.
    /// </summary>
    public SwmmHydrologicModel()
    {
        // Defaults for a new model: a run every 5 minutes, results reported every 5 minutes, wet
        // and dry steps of 2 and 15 minutes, 6 hours of initialization and 3 hours of forecast.
        // RunHistoryToKeep starts at 2 days, above the 6-hour Initialization, so the check in
        // OnValidate(IObjectValidationContext) passes for a fresh instance.
        InfluxScheduler = new InfluxSchedulerConfiguration { Period = new PeriodSpan(5, PeriodSpanUnit.Minutes) };
        ReportStep = TimeSpan.FromMinutes(5);
        WetStep = TimeSpan.FromMinutes(2);
        DryStep = TimeSpan.FromMinutes(15);
        Initialization = TimeSpan.FromHours(6);
        HindCastOffset = TimeSpan.FromMinutes(10);
        Forecast = TimeSpan.FromHours(3);
        Timeout = TimeSpan.FromMinutes(5);
        RunHistoryToKeep = TimeSpan.FromDays(2);
        TimeSeriesStep = TimeSpan.FromMinutes(5);
        // ForecastFilter and WashOffs start non-null. TemperatureTimeSeries stays null, which
        // keeps snow-depth output off in CompleteSnowOutput until it is set.
        ForecastFilter = new ForecastFilter();
        WashOffs = new();
    }

    /// <summary>
    /// Gets a value indicating whether the task requires an input.
    /// </summary>
    public bool RequiresInput => true;

    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Scheduler))]
    [DataMember]
    [ConfigurationPersistable]
    [System.ComponentModel.DataAnnotations.Required]
    public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.ReportStep))]
    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(false)]
    public TimeSpan ReportStep { get; set; }

    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.HindCastOffset))]
    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(true)]
    public TimeSpan HindCastOffset { get; set; }

    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.TimeOut))]
    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(false)]
    public TimeSpan Timeout { get; set; }

    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Forecast))]
    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(true)]
    [System.ComponentModel.DataAnnotations.Required]
    public TimeSpan Forecast { get; set; }

    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Initialization))]
    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(false)]
    public TimeSpan Initialization { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.UseBinaryOutput))]
    public bool UseBinaryOutput { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.EnablePollution))]
    public bool EnablePollution { get; set; }

    /// <summary>
    /// Must not be shorter than Initialization; OnValidate(IObjectValidationContext) adds an error
    /// when it is.
    /// </summary>
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.RunHistoryToKeep))]
    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(false)]
    public TimeSpan RunHistoryToKeep { get; set; }

    /// <summary>
    /// Marked persistable but carries no DataMember, so data contract serialization of this class
    /// leaves it out.
    /// </summary>
    [ConfigurationPersistable]
    public byte[] FileContent { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.WetStep))]
    [PositiveValue(false)]
    public TimeSpan WetStep { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.DryStep))]
    [PositiveValue(false)]
    public TimeSpan DryStep { get; set; }

    /// <summary>
    /// OnValidate compares this for exact equality with the rainfall model's TimeStep, and a
    /// mismatch adds only a warning.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.TimeSeriesStep))]
    [PositiveValue(true)]
    public TimeSpan TimeSeriesStep { get; set; }

    /// <summary>
    /// When set, saving gives every catchment a snow-depth output series. When null, saving deletes
    /// the existing snow-depth mappings.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Temperature))]
    public SwmmMixedInput TemperatureTimeSeries { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.ForecastFilter))]
    public ForecastFilter ForecastFilter { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.WashOffs))]
    public Collection<WashOff> WashOffs { get; set; }

    /// <inheritdoc/>
    public void RegisterTrackerDepencies(ITimeSeriesTrackerManager tracker, IEntityStore entityStore)
    {
        // pollution serie registration
        if (EnablePollution)
        {
            // Collects every scalar series whose source is a PollutionDataSource for one of this
            // model's pollutant children. Each pollutant rescans all scalar series in the store,
            // so the cost grows with pollutants times series.
            var pollutantSeries = new List<ScalarTimeSeries>();
            foreach (var pollutant in entityStore.GetChildren<Pollutant>(this))
            {
                var pollutantSerie = entityStore.GetEntities<ScalarTimeSeries>().Where(ts => ts.Source is PollutionDataSource d && d.Pollutant == pollutant).ToArray();
                pollutantSeries.AddRange(pollutantSerie);
            }

            // Registered under this model's Id with false as the last argument. With pollution
            // off, no call is made at all, not even with an empty list.
            tracker.RegisterDependencies(Id, pollutantSeries, false);
        }
    }

    /// <summary>
    /// Gets the user default option for a given sites context.
    /// </summary>
    /// <returns>User default option.</returns>
    public TaskUserParameters GetUserRunDefaultOptions()
    {
        // The task is built only to compute defaults. With no execution context here, the
        // execution repository is resolved from ServiceProvider.
        var task = new SwmmTask<SwmmHydrologicModel>(this, ServiceProvider.GetService<IModelExecutionRepository>());
        return task.GetUserRunDefaultOptions();
    }

    public ScalarTimeSeries GetPollutantSerie(Catchment catchment, Pollutant pollutant)
    {
        // The tag is built from the pollutant Id with invariant formatting, so an Id of 42 gives
        // SWMM_POLLUTANT_42_WASH. It is the same format CompletePollutantOutput uses when creating
        // the series.
        const string pollutantTag = "SWMM_POLLUTANT_{0}_WASH";
        var tag = pollutantTag.FormatInvariantCulture(pollutant.Id);
        return catchment.GetAttachedScalarTimeSeries(tag);
    }

    public ScalarTimeSeries GetPollutantBuildUpSerie(Catchment catchment, Pollutant pollutant)
    {
        const string pollutantTag = "SWMM_POLLUTANT_{0}_BUILDUP";
        var tag = pollutantTag.FormatInvariantCulture(pollutant.Id);
        return catchment.GetAttachedScalarTimeSeries(tag);
    }

    public ScalarTimeSeries GetSnowDepthSerie(Catchment catchment)
    {
        return catchment.GetAttachedScalarTimeSeries(SnowDepthTag);
    }

    /// <summary>
    /// Each call builds a new SwmmTask, so no task object is shared between runs. The repository
    /// comes from the context rather than from ServiceProvider.
    /// </summary>
    public void Execute(IInfluxTaskExecutionContext context)
    {
        var task = new SwmmTask<SwmmHydrologicModel>(this, context.ModelExecutionRepository);
        task.Execute(context);
    }

    public void ExecuteOffline(IOfflineSimulationExecutionContext context)
    {
        var task = new SwmmTask<SwmmHydrologicModel>(this, context.ModelExecutionRepository);
        task.ExecuteOffline(context);
    }

    /// <summary>
    /// Returns only build-up series, one for each sub-catchment and pollutant pair that has one
    /// attached; wash-off series are not included. With pollution off, the array is empty.
    /// </summary>
    public TimeSeriesBase<double>[] GetExtraSeries(IConfigurationRepository repository, IModelMetadata modelMetadata)
    {
        var result = new List<TimeSeriesBase<double>>();

        if (EnablePollution)
        {
            // input
            var subCatchments = repository.GetChildren<Catchment>(CatchmentReference.Id, modelMetadata);
            // Sub-catchments are the children of the referenced catchment, while pollutants are
            // children of this model.
            var pollutants = repository.GetChildren<Pollutant>(Id, modelMetadata);

            foreach (var subCatchment in subCatchments)
            {
                // Loads the attached-series mappings owned by the current sub-catchment once per
                // sub-catchment, and every pollutant then searches that set.
                var serieFilters = new ObjectCriteria();
                serieFilters.Types.Add(typeof(AttachedScalarTimeSeriesMapping));
                serieFilters.Properties.Add(new ObjectPropertyCriteria(nameof(ScalarTimeSeries.OwnerEntityReference), subCatchment.Id!));

                var series = repository.Get(serieFilters).OfType<AttachedScalarTimeSeriesMapping>();

                foreach (var pollutant in pollutants)
                {
                    var buildUpTag = "SWMM_POLLUTANT_{0}_BUILDUP".FormatInvariantCulture(pollutant.Id);

                    // Tags are matched ignoring case, and SingleOrDefault throws if one
                    // sub-catchment has two matching mappings. A mapping without a time series is
                    // skipped.
                    var output = series.SingleOrDefault(e => e.Tag.Equals(buildUpTag, StringComparison.OrdinalIgnoreCase));
                    if (output?.TimeSeries != null)
                    {
                        result.Add(output.TimeSeries);
                    }
                }
            }
        }

        return result.ToArray();
    }

    public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore)
    {
        // Output series are all time series found below this model in the entity hierarchy.
        return this.GetDescendantTimeSeries(entityStore).ToList();
    }

    [ExcludeFromCodeCoverage]
    public async Task<AssetProviderSynchronizationResult> SynchronizeAsync(AssetConnectorContext context)
    {
        // Runs the import service's Update for this model's Id with the connector's file content.
        // The result then reports whatever the import context recorded as added, updated and
        // deleted.
        ImportContext importContext = new ImportContext(this.ServiceProvider.GetService<IConfigurationApplication>());
        var service = this.ServiceProvider.GetService<ISwmmImportService>();
        service.Update(importContext, this.Id, context.AssetConnectorFileContent);
        var added = importContext.GetAddedEntities();
        var updated = importContext.GetUpdatedEntities();
        var deleted = importContext.GetDeletedEntities();

        return AssetProviderSynchronizationResultBuilder.Create()
            .WithAddedEntities(added)
            .WithUpdatedEntities(updated)
            .WithDeletedEntities(deleted)
            .Build();
    }

    #region Override methods

    /// <inheritdoc/>
    protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
    {
        // The base save runs first. ModelVersion is then reset from the current UTC time, so every
        // save changes it.
        base.OnSaveInfluxEntity(context);

        ModelVersion = DateTime.UtcNow.ToString(CultureInfo.CurrentCulture);

        // SumpIn / SumpOut
        var outputs = this.GetOutputs(context);
        // This model's HydrologyModelOutput children are completed before any catchment-level
        // series.
        this.CompleteHydrologyOutputs(context, outputs);

        // get sub catchment
        if (CatchmentReference?.Id is not null)
        {
            // Pollutant and snow series are handled only when a catchment is referenced. Without
            // one, neither pass runs, so their stale mappings are not deleted either.
            var catchments = context.GetChildren<Catchment>(CatchmentReference.Id.Value);

            // - pollutant generation
            this.CompletePollutantOutput(context, catchments);

            // - snow depth
            this.CompleteSnowOutput(context, catchments);
        }
    }

    protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
    {
        base.OnValidate(context);

        try
        {
            // An exception anywhere in these checks becomes a single validation error instead of
            // escaping, and the checks after the failing point are skipped.
            var modelOutputs = GetModelOutputs(context.EntityStore);

            // check rainfall if any
            if (RainfallModel is not null)
            {
                // A step mismatch adds a Warning, not an Error.
                if (RainfallModel.TimeStep != TimeSeriesStep)
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Warning, SwmmResources.TimestepMismatch));
                }

                var rainfallModelOutputs = RainfallModel.GetModelOutputs(context.EntityStore);
                foreach (var sub in modelOutputs)
                {
                    // Each model output needs exactly one rainfall output whose SubCatchmentTag
                    // equals its name, ignoring case. A duplicate makes SingleOrDefault throw, and
                    // the catch block reports that throw.
                    var rainfallModelOutput = rainfallModelOutputs.SingleOrDefault(e => string.Equals(e.SubCatchmentTag, sub.Name, StringComparison.OrdinalIgnoreCase));
                    if (rainfallModelOutput is null)
                    {
                        context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, SwmmResources.MissingSubInRainfall.FormatInvariantCulture(sub.Name)));
                    }
                }
            }

            // check catchment
            if (this.Catchment is not null)
            {
                var subCatchments = this.Catchment.GetSubCatchments(context.EntityStore);
                foreach (var sub in modelOutputs)
                {
                    // The same rule applies against the catchment's sub-catchments, matched by
                    // Name ignoring case.
                    var catchment = subCatchments.SingleOrDefault(e => string.Equals(e.Name, sub.Name, StringComparison.OrdinalIgnoreCase));
                    if (catchment is null)
                    {
                        context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, SwmmResources.MissingSubInCatchment.FormatInvariantCulture(sub.Name)));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            context.AddValidationExceptionError(this, ex);
        }
    }

    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);
        // The test is strictly less-than. A 6-hour Initialization with a 4-hour RunHistoryToKeep
        // fails, while equal values pass.
        if (RunHistoryToKeep < Initialization)
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, SwmmResources.RunHistoryLesserThanInitialization));
        }
    }

    private HydrologyModelOutput[] GetOutputs(IInfluxEntitySaveChangesContext context)
    {
        // Returns the model's direct HydrologyModelOutput children, which OnSaveInfluxEntity
        // passes to CompleteHydrologyOutputs.
        return context.GetChildren<HydrologyModelOutput>(Id);
    }

    private void CompletePollutantOutput(IInfluxEntitySaveChangesContext context, Catchment[] catchments)
    {
        // load exsting outputs
        var catchmentFilters = new ObjectCriteria();
        catchmentFilters.Types.Add(typeof(AttachedScalarTimeSeriesMapping));
        catchmentFilters.Properties.Add(new ObjectPropertyCriteria(nameof(ScalarTimeSeries.OwnerEntityReference), Id));

        // Existing attached series are loaded once and crossed off as each wanted series is
        // confirmed. Whatever is left at the end gets deleted, so turning off EnablePollution,
        // removing a pollutant or dropping a catchment also removes its stale wash-off and
        // build-up series. Only pollutant mappings are loaded, so the snow-depth series handled in
        // CompleteSnowOutput are never deleted here.
        var outputs = context.Repository.Get(catchmentFilters).OfType<AttachedScalarTimeSeriesMapping>().Where(e => e.Tag.StartsWith("SWMM_POLLUTANT_", StringComparison.Ordinal)).ToList();

        // pollutant
        if (EnablePollution)
        {
            // These formats match the tags that GetPollutantSerie, GetPollutantBuildUpSerie and
            // GetExtraSeries use to look series up.
            const string pollutantWashOffTag = "SWMM_POLLUTANT_{0}_WASH";
            const string pollutantBuildUpTag = "SWMM_POLLUTANT_{0}_BUILDUP";
            var pollutants = context.GetChildren<Pollutant>(Id);
            foreach (var catchment in catchments)
            {
                foreach (var pollutant in pollutants)
                {
                    // wash off
                    var washOffTag = pollutantWashOffTag.FormatInvariantCulture(pollutant.Id);
                    // The display name is formatted with the current culture, while the tag stays
                    // culture-invariant.
                    var washOffDisplayName = SwmmResources.WashOff.FormatCurrentCulture(pollutant.Name);
                    // GetOrCreateAttachedSeries is called for this catchment and tag. A model
                    // source is assigned only when no source is configured, so an existing source
                    // is kept across saves.
                    var pollutantSerie = context.GetOrCreateAttachedSeries(catchment, washOffTag, washOffDisplayName).AssignModelSourceIfNotConfigured();

                    // load existing
                    var output = outputs.SingleOrDefault(serie => serie.OwnerEntity == catchment && serie.Tag == washOffTag);
                    if (output is not null)
                    {
                        // Crossing the mapping off the list keeps it from the delete loop at the
                        // end. The tag comparison here is case-sensitive.
                        outputs.Remove(output);
                    }

                    // build up
                    var buildUpTag = pollutantBuildUpTag.FormatInvariantCulture(pollutant.Id);
                    var buildUpDisplayName = SwmmResources.BuildUp.FormatCurrentCulture(pollutant.Name);
                    var pollutantBuildUp = context.GetOrCreateAttachedSeries(catchment, buildUpTag, buildUpDisplayName).AssignModelSourceIfNotConfigured();

                    // load existing
                    var buildUp = outputs.SingleOrDefault(serie => serie.OwnerEntity == catchment && serie.Tag == buildUpTag);
                    if (buildUp is not null)
                    {
                        outputs.Remove(buildUp);
                    }
                }
            }
        }

        // delete not created series
        foreach (var output in outputs)
        {
            // Anything still listed was not confirmed above and is removed from the repository.
            context.Repository.Delete(output);
        }
    }

    private void CompleteSnowOutput(IInfluxEntitySaveChangesContext context, Catchment[] catchments)
    {
        // load exsting outputs
        var catchmentFilters = new ObjectCriteria();
        catchmentFilters.Types.Add(typeof(AttachedScalarTimeSeriesMapping));
        catchmentFilters.Properties.Add(new ObjectPropertyCriteria(nameof(ScalarTimeSeries.OwnerEntityReference), Id));

        // Only mappings tagged exactly with SnowDepthTag are loaded, so pollutant mappings are
        // untouched here.
        var outputs = context.Repository.Get(catchmentFilters).OfType<AttachedScalarTimeSeriesMapping>().Where(e => e.Tag == SnowDepthTag).ToList();

        if (TemperatureTimeSeries is not null)
        {
            foreach (var catchment in catchments)
            {
                // retrieve or create model output serie
                var snowSerie = context.GetOrCreateAttachedSeries(catchment, SnowDepthTag, SwmmResources.SnowDepth).AssignModelSourceIfNotConfigured().AssignStandardQuantityIfNotConfigured(() => context.GetStandardQuantity(StandardQuantities.Height));
                // If the series still has no source and is not computed, a model source is set
                // directly.
                if (snowSerie.HasNoSourceAndIsNotComputed())
                {
                    snowSerie.Source = new ModelScalarDataSource();
                }

                // load existing
                var output = outputs.SingleOrDefault(output => output.OwnerEntity == catchment && output.Tag == SnowDepthTag);
                if (output is not null)
                {
                    outputs.Remove(output);
                }
            }
        }

        // delete not created series
        foreach (var output in outputs)
        {
            // With TemperatureTimeSeries null, every snow-depth mapping loaded above is deleted.
            context.Repository.Delete(output);
        }
    }

    protected override void OnDeleteEntity(IConfigurationRepository repository)
    {
        // Deletion does nothing beyond the base behaviour.
        base.OnDeleteEntity(repository);
    }

    #endregion
}
