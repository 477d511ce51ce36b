/*
 * Stores the configuration of a SWMM hydraulic model and rebuilds it from an uploaded zip archive.
 * SynchronizeAsync splits the archive into one .inp entry and any other files, then loads the .inp
 * into a shared inp file service. In a fixed order it stores the cleaned .inp text, stores the
 * other files as base64, builds the model structure, reconciles the pollutant lists and creates or
 * updates branches. Every step reports through one synchronization result builder. Validation
 * warns when a time series exists while its enabling flag is off. Saving regenerates series
 * through a service and then aligns the per-pollutant settings lists with the enabled pollutants.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Configuration.Services;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Core;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Swmm.Configuration;
using Lordetro.Em2s.Application.Configuration.Abstractions;
using Lordetro.Em2s.Configuration.Services;

namespace FendaVia.Influx.Swmm.Entities
{
    [DataContract(Name = "SwmmModel", Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SwmmModel))]
    public class SwmmModel : HydraulicModel, IReadableSourcesFilterable
    {
        /// <summary>
        /// Gathers the zip entries of one synchronization: at most one .inp entry, plus any number
        /// of other entries keyed by file name. Each entry is copied fully into a byte array, so
        /// nothing depends on the archive stream after GetImportFilesAsync disposes it.
        /// </summary>
        private class ImportFiles
        {
            /// <summary>
            /// Keyed by entry.Name, which drops the folder path, so "a/x.dat" and "b/x.dat"
            /// collide. The default string comparer is ordinal and case-sensitive, so "X.dat" and
            /// "x.dat" are two keys. The shown code never stores a null value.
            /// </summary>
            private readonly Dictionary<string, ImportFile?> additionalFiles = [];

            public ImportFile? InpImportFile { get; private set; }

            public async Task AddInpFileAsync(ZipArchiveEntry entry)
            {
                // A second .inp entry throws before it is read, and the exception ends the whole
                // synchronization. Archive order therefore never decides which .inp wins.
                if (InpImportFile is not null)
                {
                    throw new NotSupportedException(LocalizableString.FromFormatCurrentCulture(SwmmResources.SynchroErrorSeveralInpFilesFound));
                }

                await using var entryStream = entry.Open();
                using var entryMemoryStream = new MemoryStream();
                // The entry is buffered completely in memory. ToArray then returns exactly the
                // bytes written, whatever capacity the stream grew to.
                await entryStream.CopyToAsync(entryMemoryStream);

                var entryStreamContent = entryMemoryStream.ToArray();

                InpImportFile = new ImportFile
                {
                    FileName = entry.Name,
                    FileContent = entryStreamContent
                };
            }

            public async Task AddAdditionalFileAsync(ZipArchiveEntry entry)
            {
                // A repeated bare file name throws NotSupportedException naming the file, instead
                // of silently overwriting the earlier entry.
                if (additionalFiles.ContainsKey(entry.Name))
                {
                    throw new NotSupportedException(SwmmResources.ErrorAdditionalFileNameDuplicated.FormatCurrentCulture(entry.Name));
                }

                using var entryStream = entry.Open();
                using var entryMemoryStream = new MemoryStream();
                await entryStream.CopyToAsync(entryMemoryStream);

                var entryStreamContent = entryMemoryStream.ToArray();

                additionalFiles[entry.Name] = new ImportFile
                {
                    FileName = entry.Name,
                    FileContent = entryStreamContent
                };
            }

            public IEnumerable<ImportFile> GetAdditionalImportFiles()
            {
                // Returns the dictionary's own value collection in its enumeration order.
                // HandleAdditionalFiles consumes it once, right after all entries have been added.
                return additionalFiles.Values;
            }
        }

        private record ImportFile
        {
            public string FileName { get; init; }

            public byte[] FileContent { get; init; }
        }

        /// <summary>
        /// Each synchronization leaves this list alone. Only validation reads it, through
        /// CheckFileSuffixes, which reports duplicate suffixes and suffixes containing characters
        /// invalid in file names.
        /// </summary>
        [DataMember]
        [LocalizableDisplayName(typeof (SwmmResources), nameof (SwmmResources.AdditionalHotstartFilesSuffixes))]
        [ConfigurationPersistable]
        public Collection<string> AdditionalHotstartFilesSuffixes { get; set; } = [];

        /// <summary>
        /// Replaced wholesale by HandleAdditionalFiles on each synchronization. It holds every
        /// non-.inp archive entry, with its content stored as base64 text.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        public Collection<AdditionalModelFileSettings> AdditionalModelFiles { get; set; } = [];

        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.WriteTimeSeriesInExternalFiles))]
        [ConfigurationPersistable]
        public bool WriteTimeSeriesInExternalFiles { get; set; } = true;

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.ForceExportAllResults))]
        public bool ForceExportAllResults { get; set; } = true;

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SubcatchmentPollutantsTimeSeries))]
        public Collection<KeyValueTableTimeSeries> SubcatchmentPollutantsTimeSeries { get; set; } = [];

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.NodePollutantsTimeSeries))]
        public Collection<KeyValueTableTimeSeries> NodePollutantsTimeSeries { get; set; } = [];

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.LinkPollutantsTimeSeries))]
        public Collection<KeyValueTableTimeSeries> LinkPollutantsTimeSeries { get; set; } = [];

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Pollutants))]
        public Collection<PollutantSetting> Pollutants { get; set; } = [];

        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.WashoffConcentration))]
        [ConfigurationPersistable]
        public List<WashoffVariableSetting> SubCatchmentPollutantSettings { get; set; } = [];

        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.PollutantConcentration))]
        [ConfigurationPersistable]
        public List<PollutantVariableSetting> NodePollutantSettings { get; set; } = [];

        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.PollutantConcentration))]
        [ConfigurationPersistable]
        public List<PollutantVariableSetting> LinkPollutantSettings { get; set; } = [];

        /// <summary>
        /// The serialized name drops the "Reference" suffix. The public wrapper properties below
        /// read and write Instance, while validation warnings point at this reference property
        /// itself.
        /// </summary>
        [DataMember(Name = "SubcatchmentRainfallRateTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SubcatchmentRainfallRateTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.TotalRainfallRate)]
        private EntityReference<KeyValueTableTimeSeries> SubcatchmentRainfallRateTimeSeriesReference { get; set; } = new(true);

        [DataMember(Name = "SubcatchmentRunoffFlowTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SubcatchmentRunoffFlowTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.TotalRainfallRate)]
        private EntityReference<KeyValueTableTimeSeries> SubcatchmentRunoffFlowTimeSeriesReference { get; set; } = new(true);

        [DataMember(Name = "NodeStoredWaterVolumeTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.NodeStoredWaterVolumeTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        private EntityReference<KeyValueTableTimeSeries> NodeStoredWaterVolumeTimeSeriesReference { get; set; } = new(true);

        [DataMember(Name = "LinkCapacityTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.LinkCapacityTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        private EntityReference<KeyValueTableTimeSeries> LinkCapacityTimeSeriesReference { get; set; } = new(true);

        /// <summary>
        /// This flag and the others below are compared with their matching series during
        /// validation. A series that exists while its flag is false produces a warning; a flag that
        /// is true with no series produces nothing.
        /// </summary>
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.IsRainfallRateEnabled))]
        [ConfigurationPersistable]
        public bool IsRainfallRateEnabled { get; set; }

        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.IsRunoffFlowEnabled))]
        [ConfigurationPersistable]
        public bool IsRunoffFlowEnabled { get; set; }

        /// <summary>
        /// The water-depth flag is checked against the inherited LevelTimeSeries, not against a
        /// series named after depth.
        /// </summary>
        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.IsWaterDepthEnabled))]
        [ConfigurationPersistable]
        public bool IsWaterDepthEnabled { get; set; }

        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.IsStoredWaterVolumeEnabled))]
        [ConfigurationPersistable]
        public bool IsStoredWaterVolumeEnabled { get; set; }

        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.IsFlowEnabled))]
        [ConfigurationPersistable]
        public bool IsFlowEnabled { get; set; }

        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.IsSpeedEnabled))]
        [ConfigurationPersistable]
        public bool IsSpeedEnabled { get; set; }

        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.IsVolumeEnabled))]
        [ConfigurationPersistable]
        public bool IsVolumeEnabled { get; set; }

        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.IsCapacityEnabled))]
        [ConfigurationPersistable]
        public bool IsCapacityEnabled { get; set; }

        /// <summary>
        /// Always true for this model type.
        /// </summary>
        public override bool RequiresInput => true;

        /// <summary>
        /// HandleInpFile sets this only when the uploaded .inp passes IsValidInpFile, and stores it
        /// without its TIMESERIES section. OnValidate reports an error while it is null, empty or
        /// whitespace.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        public string? InpFileContent { get; set; }

        [DataMember]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.ExecutableProfileName))]
        [ConfigurationPersistable]
        [Required]
        public string? ExecutableProfileName { get; set; }

        /// <summary>
        /// These four wrappers give typed access to the private reference holders, so callers never
        /// touch EntityReference directly.
        /// </summary>
        public KeyValueTableTimeSeries? SubcatchmentRainfallRateTimeSeries
        {
            get => SubcatchmentRainfallRateTimeSeriesReference.Instance;
            set => SubcatchmentRainfallRateTimeSeriesReference.Instance = value;
        }

        public KeyValueTableTimeSeries? SubcatchmentRunoffFlowTimeSeries
        {
            get => SubcatchmentRunoffFlowTimeSeriesReference.Instance;
            set => SubcatchmentRunoffFlowTimeSeriesReference.Instance = value;
        }

        public KeyValueTableTimeSeries? NodeStoredWaterVolumeTimeSeries
        {
            get => NodeStoredWaterVolumeTimeSeriesReference.Instance;
            set => NodeStoredWaterVolumeTimeSeriesReference.Instance = value;
        }

        public KeyValueTableTimeSeries? LinkCapacityTimeSeries
        {
            get => LinkCapacityTimeSeriesReference.Instance;
            set => LinkCapacityTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Returns an empty list whatever the entity store contains.
        /// </summary>
        public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(FendaVia.Influx.Execution.IExecutionEntityStore entityStore)
        {
            return [];
        }

        public override async Task<AssetProviderSynchronizationResult> SynchronizeAsync(AssetConnectorContext context)
        {
            // Reading the archive comes first. Duplicate .inp entries or duplicate bare file names
            // throw here, before any service is resolved or any entity changes.
            var importFiles = await GetImportFilesAsync(context.AssetConnectorFileContent);

            if (importFiles.InpImportFile == null)
            {
                throw new NotSupportedException(LocalizableString.FromFormatCurrentCulture(SwmmResources.SynchroErrorInpFileNotFound));
            }

            // Only one inp file service instance is resolved for the whole run, and it keeps state
            // between calls. HandleInpFile loads it, and the structure, pollutant and branch steps
            // then read from it, so that load has to happen before them.
            var inpFileService = ServiceProvider.GetService<IInpFileService>();
            var swmmSynchronizationService = ServiceProvider.GetService<ISwmmSynchronizationService>();
            var configurationApplication = ServiceProvider.GetService<IConfigurationApplication>();
            var modelMetadata = ServiceProvider.GetService<IModelMetadata>();
            var configurationRepository = configurationApplication.RepositoriesFactory.CreateConfigurationRepositoryFromCurrentVersion();
            // The entity is reloaded from the current configuration version and all later changes
            // go to that copy, not to this. Single throws if no SwmmModel, or more than one, has
            // this Id.
            var model = configurationRepository.Get(new ObjectCriteria { FlattenEmbedded = true }).OfType<SwmmModel>().Single(m => m.Id == Id);
            var syncResult = AssetProviderSynchronizationResultBuilder.Create();
            var projectionSystem = configurationRepository.Get<ProjectionSystem>(ProjectionReference.Id.Value);
            // These existing children are matched against branches derived from the .inp by
            // ExternalId in CreateOrUpdateBranches.
            var existingBranches = configurationRepository.GetChildren<SwmmBranch>(parentId: Id, modelMetadata);

            // An invalid .inp only adds error entries to the result. InpFileContent then keeps its
            // earlier value, yet the following steps still read the content loaded into the
            // service. A valid file has its TIMESERIES section removed before those steps read it.
            model.HandleInpFile(importFiles.InpImportFile, syncResult, inpFileService);
            // Runs whatever the .inp validity. An archive holding only the .inp clears
            // AdditionalModelFiles.
            model.HandleAdditionalFiles(importFiles.GetAdditionalImportFiles());

            // Create the model structure.
            model.ImportModel(swmmSynchronizationService.GenerateModelStructure(inpFileService, projectionSystem));
            // Reconciles Pollutants with the POLLUT section now loaded in the service, and
            // rebuilds the three per-pollutant settings lists.
            model.InitSwmmModel(inpFileService);
            model.CreateOrUpdateBranches(inpFileService, swmmSynchronizationService, existingBranches, syncResult);

            // The reloaded model is reported as updated here. New branches were reported as added,
            // and matched branches as updated, inside CreateOrUpdateBranches.
            syncResult.WithUpdatedEntity(model);

            return syncResult.Build();
        }

        /// <summary>
        /// Filters only for a SWMM run configuration whose IgnoreHydraulicRoutage is true. It then
        /// keeps sources whose ModelIdentifier equals the Id of some catchment in ModelStructure.
        /// Example: catchments C1 and C2 with sources C1, N5 and C2 keep C1 and C2. In every other
        /// case it returns a new list holding all sources. Each source scans the whole catchment
        /// list.
        /// </summary>
        public List<HydraulicModelScalarDataSource> FilterCatchmentsRelatedSources(RunConfiguration runConfiguration, IEnumerable<HydraulicModelScalarDataSource> sources)
        {
            if (runConfiguration is SwmmModelRunConfiguration swmmRunConfiguration && swmmRunConfiguration.IgnoreHydraulicRoutage)
            {
                var catchments = ModelStructure.GetAllCatchments();

                return sources
                    .Where(source => catchments.Any(catchment => catchment.Id == source.ModelIdentifier))
                    .ToList();
            }

            return sources.ToList();
        }

        /// <summary>
        /// Throws if the bytes are not a readable zip archive. Both streams live only inside the
        /// using block, which is safe because ImportFiles has already copied every entry's content.
        /// </summary>
        private static async Task<ImportFiles> GetImportFilesAsync(byte[] zipContent)
        {
            var importFiles = new ImportFiles();

            using (var memoryStream = new MemoryStream(zipContent))
            {
                using var archive = new ZipArchive(memoryStream, ZipArchiveMode.Read);

                // Read entries from zip file.
                foreach (var entry in archive.Entries)
                {
                    // Entries whose full name ends in a forward slash or backslash are folder
                    // markers with no content, so they are skipped. Entries inside folders are
                    // still read.
                    if (!entry.FullName.EndsWith('/') && !entry.FullName.EndsWith('\\'))
                    {
                        // The extension test ignores case, so "Model.INP" counts as the .inp.
                        // "model.inp.bak" has the extension ".bak" and becomes an additional file.
                        if (Path.GetExtension(entry.Name).Equals(".inp", StringComparison.OrdinalIgnoreCase))
                        {
                            await importFiles.AddInpFileAsync(entry);
                        }
                        else
                        {
                            await importFiles.AddAdditionalFileAsync(entry);
                        }
                    }
                }
            }

            return importFiles;
        }

        /// <summary>
        /// Clears the list first, so files missing from the new archive disappear from the
        /// configuration. Example: 3 bytes of content become a 4-character base64 string.
        /// </summary>
        private void HandleAdditionalFiles(IEnumerable<ImportFile> importFiles)
        {
            AdditionalModelFiles.Clear();

            foreach (var importFile in importFiles)
            {
                AdditionalModelFiles.Add(new AdditionalModelFileSettings
                {
                    FileName = importFile.FileName,
                    FileContent = Convert.ToBase64String(importFile.FileContent)
                });
            }
        }

        /// <summary>
        /// Adds branches that are new, and updates only LinksConfiguration on branches that already
        /// exist. Existing branches the .inp no longer yields are neither removed nor reported.
        /// </summary>
        private void CreateOrUpdateBranches(IInpFileService inpFileService, ISwmmSynchronizationService swmmSynchronizationService, SwmmBranch[] existingBranches, AssetProviderSynchronizationResultBuilder syncResult)
        {
            foreach (var branch in swmmSynchronizationService.GetBranchesFromInp(inpFileService))
            {
                // SingleOrDefault throws if two existing branches share the ExternalId, and that
                // aborts the synchronization.
                var existingBranch = existingBranches.SingleOrDefault(existingBranch => existingBranch.ExternalId == branch.ExternalId);

                //Create the branches that doesn't exists
                if (existingBranch == null)
                {
                    // Called on the reloaded model in SynchronizeAsync, so new branches are
                    // parented to that instance.
                    branch.Parent = this;

                    syncResult.WithAddedEntity(branch);
                }
                else
                {
                    // Update linkConfiguration
                    existingBranch.LinksConfiguration = branch.LinksConfiguration;
                    syncResult.WithUpdatedEntity(existingBranch);
                }
            }
        }

        /// <summary>
        /// Keeps pollutants named in POLLUT, adds new ones, and drops configured pollutants the
        /// file no longer lists. Trace: Pollutants [A, B] and file [B, C]. The not-added list
        /// starts as [A, B]; B is found and removed from it, leaving [A]; C is appended enabled;
        /// filtering out A leaves [B, C]. B keeps its IsEnabled value.
        /// </summary>
        private void InitSwmmModel(IInpFileService inpFileService)
        {
            var pollutantsNotAddedNames = Pollutants.Select(p => p.Name).ToList();

            var pollutantsInInpFile = inpFileService.GetValues("POLLUT", "Name");
            foreach (var pollutant in pollutantsInInpFile)
            {
                // If this pollutant is already referenced in the configuration model, skip.
                var existingPollutant = Pollutants.Any(p => p.Name == pollutant);
                if (existingPollutant)
                {
                    // Whatever remains in pollutantsNotAddedNames after the loop is absent from
                    // the file, and the filter below removes those pollutants.
                    pollutantsNotAddedNames.Remove(pollutant);
                    continue;
                }

                Pollutants.Add(new PollutantSetting
                {
                    Name = pollutant,
                    IsEnabled = true
                });
            }

            // Builds a new collection rather than removing items in place.
            Pollutants = Pollutants.Where(p => !pollutantsNotAddedNames.Contains(p.Name)).ToCollection();

            // The three settings lists are rebuilt from every pollutant, enabled or not, with each
            // concentration flag false. Flags set before this synchronization are not carried
            // over.
            SubCatchmentPollutantSettings = Pollutants
                .Select(pollutant => new WashoffVariableSetting(pollutant.Name)
                {
                    IsWashoffConcentrationEnabled = false
                }).ToList();
            NodePollutantSettings = Pollutants
                .Select(pollutant => new PollutantVariableSetting(pollutant.Name)
                {
                    IsPollutantsConcentrationEnabled = false
                }).ToList();
            LinkPollutantSettings = Pollutants
                .Select(pollutant => new PollutantVariableSetting(pollutant.Name)
                {
                    IsPollutantsConcentrationEnabled = false
                }).ToList();
        }

        private void CheckPollutantSeriesCoherenceFromExistingSeriesAndCurrentPollutants(IObjectValidationContext context)
        {
            // Pollutant names parsed from existing subcatchment series, minus the names of enabled
            // pollutants. Except also removes repeats, so each stale name warns once per series
            // group.
            var pollutantsWithoutPollutantSetting = GetPollutantsFromSeriesForSubcatchment()
                .Except(Pollutants.Where(pollutant => pollutant.IsEnabled).Select(pollutant => pollutant.Name));

            foreach (var pollutant in pollutantsWithoutPollutantSetting)
            {
                context.AddPropertyWarning(() => SubcatchmentPollutantsTimeSeries, $"{SwmmResources.WarningSerieIncoherenceObsoleteSerie.LocalizableFormatted()} - {pollutant}");
            }

            // The same test repeated for node series and, below, for link series. A series named
            // after a disabled or unknown pollutant gets a warning.
            var pollutantsWithoutPollutantSettingFromPollutantsSeries = GetPollutantsFromSeriesForNode()
                .Except(Pollutants.Where(pollutant => pollutant.IsEnabled).Select(pollutant => pollutant.Name));

            foreach (var pollutant in pollutantsWithoutPollutantSettingFromPollutantsSeries)
            {
                context.AddPropertyWarning(() => NodePollutantsTimeSeries, $"{SwmmResources.WarningSerieIncoherenceObsoleteSerie.LocalizableFormatted()} - {pollutant}");
            }

            var pollutantsWithoutPollutantSettingFromLinkSeries = GetPollutantsFromSeriesForLink()
                .Except(Pollutants.Where(pollutant => pollutant.IsEnabled).Select(pollutant => pollutant.Name));

            foreach (var pollutant in pollutantsWithoutPollutantSettingFromLinkSeries)
            {
                context.AddPropertyWarning(() => LinkPollutantsTimeSeries, $"{SwmmResources.WarningSerieIncoherenceObsoleteSerie.LocalizableFormatted()} - {pollutant}");
            }
        }

        private void CheckSubCatchmentPollutantSeriesCoherence(IObjectValidationContext context)
        {
            foreach (var pollutantSetting in SubCatchmentPollutantSettings)
            {
                // The expected series name comes from SwmmModelService. A warning is raised only
                // when the setting's flag is off and a series with exactly that name exists.
                var serieName = SwmmModelService.GetWashoffConcentrationName(pollutantSetting.PollutantName);

                // SingleOrDefault throws if two series in the collection share this name, and the
                // same holds in the node and link checks.
                var serieForCurrentPollutant = SubcatchmentPollutantsTimeSeries.SingleOrDefault(series => series.Name == serieName);

                if (!pollutantSetting.IsWashoffConcentrationEnabled && serieForCurrentPollutant != null)
                {
                    context.AddPropertyWarning(() => SubcatchmentPollutantsTimeSeries, $"{SwmmResources.WarningSerieIncoherenceObsoleteSerie.LocalizableFormatted()} - {pollutantSetting.PollutantName}");
                }
            }
        }

        private void CheckNodePollutantSeriesCoherence(IObjectValidationContext context)
        {
            foreach (var pollutantSetting in NodePollutantSettings)
            {
                var serieName = SwmmModelService.GetPollutantConcentrationName(pollutantSetting.PollutantName);

                var serieForCurrentPollutant = NodePollutantsTimeSeries.SingleOrDefault(series => series.Name == serieName);

                if (!pollutantSetting.IsPollutantsConcentrationEnabled && serieForCurrentPollutant != null)
                {
                    context.AddPropertyWarning(() => NodePollutantsTimeSeries, $"{SwmmResources.WarningSerieIncoherenceObsoleteSerie.LocalizableFormatted()} - {pollutantSetting.PollutantName}");
                }
            }
        }

        private void CheckLinkPollutantSeriesCoherence(IObjectValidationContext context)
        {
            foreach (var pollutantSetting in LinkPollutantSettings)
            {
                var serieName = SwmmModelService.GetPollutantConcentrationName(pollutantSetting.PollutantName);

                var serieForCurrentPollutant = LinkPollutantsTimeSeries.SingleOrDefault(series => series.Name == serieName);

                if (!pollutantSetting.IsPollutantsConcentrationEnabled && serieForCurrentPollutant != null)
                {
                    context.AddPropertyWarning(() => LinkPollutantsTimeSeries, $"{SwmmResources.WarningSerieIncoherenceObsoleteSerie.LocalizableFormatted()} - {pollutantSetting.PollutantName}");
                }
            }
        }

        private void CheckPollutantSeriesCoherence(IObjectValidationContext context)
        {
            CheckPollutantSeriesCoherenceFromExistingSeriesAndCurrentPollutants(context);
            CheckSubCatchmentPollutantSeriesCoherence(context);
            CheckNodePollutantSeriesCoherence(context);
            CheckLinkPollutantSeriesCoherence(context);
        }

        private void CheckCapacitySeriesCoherence(IObjectValidationContext context)
        {
            // This check and the seven after it share one rule: a non-null series whose flag is
            // false gets a warning on its reference property. A null series or a true flag adds
            // nothing.
            if (!IsCapacityEnabled && LinkCapacityTimeSeries != null)
            {
                context.AddPropertyWarning(() => LinkCapacityTimeSeriesReference, SwmmResources.WarningSerieIncoherenceObsoleteSerie);
            }
        }

        private void CheckFlowSeriesCoherence(IObjectValidationContext context)
        {
            // FlowTimeSeries, SpeedTimeSeries, VolumeTimeSeries and LevelTimeSeries, with their
            // reference properties, come from the HydraulicModel base class.
            if (!IsFlowEnabled && FlowTimeSeries != null)
            {
                context.AddPropertyWarning(() => FlowTimeSeriesReference, SwmmResources.WarningSerieIncoherenceObsoleteSerie);
            }
        }

        private void CheckRainfallRateSeriesCoherence(IObjectValidationContext context)
        {
            if (!IsRainfallRateEnabled && SubcatchmentRainfallRateTimeSeries != null)
            {
                context.AddPropertyWarning(() => SubcatchmentRainfallRateTimeSeriesReference, SwmmResources.WarningSerieIncoherenceObsoleteSerie);
            }
        }

        private void CheckRunoffFlowSeriesCoherence(IObjectValidationContext context)
        {
            if (!IsRunoffFlowEnabled && SubcatchmentRunoffFlowTimeSeries != null)
            {
                context.AddPropertyWarning(() => SubcatchmentRunoffFlowTimeSeriesReference, SwmmResources.WarningSerieIncoherenceObsoleteSerie);
            }
        }

        private void CheckSpeedSeriesCoherence(IObjectValidationContext context)
        {
            if (!IsSpeedEnabled && SpeedTimeSeries != null)
            {
                context.AddPropertyWarning(() => SpeedTimeSeriesReference, SwmmResources.WarningSerieIncoherenceObsoleteSerie);
            }
        }

        private void CheckStoredWaterVolumeCoherence(IObjectValidationContext context)
        {
            if (!IsStoredWaterVolumeEnabled && NodeStoredWaterVolumeTimeSeries != null)
            {
                context.AddPropertyWarning(() => NodeStoredWaterVolumeTimeSeriesReference, SwmmResources.WarningSerieIncoherenceObsoleteSerie);
            }
        }

        private void CheckVolumeSeriesCoherence(IObjectValidationContext context)
        {
            if (!IsVolumeEnabled && VolumeTimeSeries != null)
            {
                context.AddPropertyWarning(() => VolumeTimeSeriesReference, SwmmResources.WarningSerieIncoherenceObsoleteSerie);
            }
        }

        private void CheckWaterDepthSeriesCoherence(IObjectValidationContext context)
        {
            if (!IsWaterDepthEnabled && LevelTimeSeries != null)
            {
                context.AddPropertyWarning(() => LevelTimeSeriesReference, SwmmResources.WarningSerieIncoherenceObsoleteSerie);
            }
        }

        private void CheckOtherSeriesCoherence(IObjectValidationContext context)
        {
            CheckCapacitySeriesCoherence(context);
            CheckFlowSeriesCoherence(context);
            CheckRainfallRateSeriesCoherence(context);
            CheckRunoffFlowSeriesCoherence(context);
            CheckSpeedSeriesCoherence(context);
            CheckStoredWaterVolumeCoherence(context);
            CheckVolumeSeriesCoherence(context);
            CheckWaterDepthSeriesCoherence(context);
        }

        private void CheckAdditionalHotstartFiles(IObjectValidationContext context)
        {
            // An empty list returns early, although CheckFileSuffixes would add nothing for it
            // anyway.
            if (AdditionalHotstartFilesSuffixes.Count == 0)
            {
                return;
            }

            CheckFileSuffixes(context, AdditionalHotstartFilesSuffixes);
        }

        private void CheckFileSuffixes(IObjectValidationContext context, IEnumerable<string> fileSuffixes)
        {
            // Equality is exact and case-sensitive. Example: ["_a", "_a", "_b"] yields one error
            // for "_a", however many times it repeats.
            var duplicateFileSuffixes = fileSuffixes.GroupBy(f => f).Where(g => g.Count() > 1);

            foreach (var group in duplicateFileSuffixes)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, SwmmResources.ErrorAdditionalFileSuffixDuplicated.FormatCurrentCulture(group.Key)));
            }

            foreach (var suffix in fileSuffixes)
            {
                // Path.GetInvalidFileNameChars depends on the operating system. A duplicated
                // invalid suffix is reported once per occurrence here, on top of its duplicate
                // error.
                if (suffix.Any(Path.GetInvalidFileNameChars().Contains))
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, SwmmResources.ErrorAdditionalFileSuffixInvalid.FormatCurrentCulture(suffix)));
                }
            }
        }

        /// <summary>
        /// The base validation runs first. A missing .inp and an unnamed additional file are
        /// errors; series incoherences are warnings; hotstart suffix problems are errors again.
        /// Every check runs, so one pass can report several problems.
        /// </summary>
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            if (string.IsNullOrWhiteSpace(InpFileContent))
            {
                context.AddError(SwmmResources.ErrorModelDefinitionRequired.LocalizableFormatted());
            }

            // Flags an unnamed file even though a synchronization always copies entry names. The
            // list is persisted and can be edited without a synchronization.
            if (AdditionalModelFiles.Any(additionalFile => string.IsNullOrWhiteSpace(additionalFile.FileName)))
            {
                context.AddError(SwmmResources.ErrorAdditionalFileWithoutName.LocalizableFormatted());
            }

            CheckPollutantSeriesCoherence(context);
            CheckOtherSeriesCoherence(context);
            CheckAdditionalHotstartFiles(context);
        }

        /// <summary>
        /// Series generation runs before the settings lists are aligned, so the service sees the
        /// lists as they stood before this save's adjustments.
        /// </summary>
        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);

            context.ServiceProvider.GetService<ISwmmModelService>().GenerateSeriesFromSettings(this, context);

            UpdatePollutantSettings();
        }

        /// <summary>
        /// Visits only pollutants currently in Pollutants. A settings entry for a name no longer
        /// listed there is neither added nor removed.
        /// </summary>
        private void UpdatePollutantSettings()
        {
            if (this?.Pollutants == null)
            {
                return;
            }

            foreach (var pollutant in Pollutants)
            {
                UpdatePollutantSetting(pollutant);
            }
        }

        /// <summary>
        /// The subcatchment, link and node methods return the distinct pollutant names parsed from
        /// their series names. Names that do not parse give an empty string and are filtered out.
        /// </summary>
        private List<string> GetPollutantsFromSeriesForSubcatchment()
        {
            return SubcatchmentPollutantsTimeSeries
                .Select(ts => GetPollutantFromPollutantSerieName(ts.Name))
                .Where(pollutantName => !string.IsNullOrWhiteSpace(pollutantName))
                .Distinct()
                .ToList();
        }

        private List<string> GetPollutantsFromSeriesForLink()
        {
            return LinkPollutantsTimeSeries
                .Select(ts => GetPollutantFromPollutantSerieName(ts.Name))
                .Where(pollutantName => !string.IsNullOrWhiteSpace(pollutantName))
                .Distinct()
                .ToList();
        }

        private List<string> GetPollutantsFromSeriesForNode()
        {
            return NodePollutantsTimeSeries
                .Select(ts => GetPollutantFromPollutantSerieName(ts.Name))
                .Where(pollutantName => !string.IsNullOrWhiteSpace(pollutantName))
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Splits on every "-" and needs exactly two parts. "Prefix - NH4" returns "NH4"; a name
        /// with no dash, or with two dashes, returns an empty string.
        /// </summary>
        private string GetPollutantFromPollutantSerieName(string serieName)
        {
            var parts = serieName.Split("-");
            if (parts.Length != 2)
            {
                // If this is an unexpected case, we return the empty string.
                return string.Empty;
            }
            return parts[1].Trim();
        }

        /// <summary>
        /// Applies the same rule to the subcatchment, node and link lists. A disabled pollutant
        /// loses its entry. An enabled pollutant without an entry gets a new one with the
        /// concentration flag false. An existing entry for an enabled pollutant keeps its flag.
        /// SingleOrDefault throws if a list holds two entries for the same name.
        /// </summary>
        private void UpdatePollutantSetting(PollutantSetting pollutant)
        {
            var subCatchmentPollutantSetting = SubCatchmentPollutantSettings
                .SingleOrDefault(setting => setting.PollutantName == pollutant.Name);

            if (subCatchmentPollutantSetting != null && !pollutant.IsEnabled)
            {
                SubCatchmentPollutantSettings.Remove(subCatchmentPollutantSetting);
            }

            if (subCatchmentPollutantSetting == null && pollutant.IsEnabled)
            {
                SubCatchmentPollutantSettings.Add(new WashoffVariableSetting(pollutant.Name)
                {
                    IsWashoffConcentrationEnabled = false,
                });
            }

            var nodePollutantSetting = NodePollutantSettings
                .SingleOrDefault(setting => setting.PollutantName == pollutant.Name);

            if (nodePollutantSetting != null && !pollutant.IsEnabled)
            {
                NodePollutantSettings.Remove(nodePollutantSetting);
            }

            if (nodePollutantSetting == null && pollutant.IsEnabled)
            {
                NodePollutantSettings.Add(new PollutantVariableSetting(pollutant.Name)
                {
                    IsPollutantsConcentrationEnabled = false,
                });
            }

            var linkPollutantSetting = LinkPollutantSettings
                .SingleOrDefault(setting => setting.PollutantName == pollutant.Name);

            if (linkPollutantSetting != null && !pollutant.IsEnabled)
            {
                LinkPollutantSettings.Remove(linkPollutantSetting);
            }

            if (linkPollutantSetting == null && pollutant.IsEnabled)
            {
                LinkPollutantSettings.Add(new PollutantVariableSetting(pollutant.Name)
                {
                    IsPollutantsConcentrationEnabled = false,
                });
            }
        }

        /// <summary>
        /// Loads the bytes into the shared service whether or not they turn out valid. Only a valid
        /// file has its TIMESERIES section stripped and its text written to InpFileContent.
        /// </summary>
        private void HandleInpFile(ImportFile inpImportFile, AssetProviderSynchronizationResultBuilder syncResult, IInpFileService inpFileService)
        {
            inpFileService.Load(inpImportFile.FileContent);

            if (IsValidInpFile(inpFileService, syncResult))
            {
                inpFileService.RemoveSection("TIMESERIES");

                InpFileContent = inpFileService.GetContent();
            }
        }

        /// <summary>
        /// Both checks always run, so a file failing both gets two error entries. The shown code
        /// requires FLOW_UNITS to be CMS and a POLLUT section to be present.
        /// </summary>
        private bool IsValidInpFile(IInpFileService inpFileService, AssetProviderSynchronizationResultBuilder syncResult)
        {
            var isValid = true;

            if (!inpFileService.HasOptionWithValue("FLOW_UNITS", "CMS"))
            {
                syncResult.AddLogEntry(Severity.Error, SwmmResources.ErrorINPFlowUnitsMustBeCMS.FromString());
                isValid = false;
            }

            if (!inpFileService.HasSection("POLLUT"))
            {
                syncResult.AddLogEntry(Severity.Error, SwmmResources.ErrorINPPollutantsNotSet.FromString());
                isValid = false;
            }

            return isValid;
        }
    }
}
