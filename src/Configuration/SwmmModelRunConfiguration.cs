using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.Scenario.Entities;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Execution;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Configuration
{
	/// <summary>
	/// Classe représentant la configuration d'exécution du modèle swmm
	/// </summary>
	[DataContract(Name = "SwmmModelRunConfiguration", Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
	[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SwmmModelRunConfiguration))]
	[ExcludeFromCodeCoverage]
	public class SwmmModelRunConfiguration : RunConfiguration
	{
		#region Properties/Propriétés

		/// <summary>
		/// Pas de temps de résultat
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[PositiveValue(true)]
		[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.ResultsTimeStep))]
		public TimeSpan ResultsTimeStep { get; set; } = TimeSpan.FromMinutes(5);

		/// <summary>
		/// Utilisation des fichiers binaires de résultats par Swmm
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.UseBinaryResultsFiles))]
		public bool UseBinaryResultsFiles { get; set; } = true;

		/// <summary>
		/// Nombre de threads
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[PositiveValue(false)]
		[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.NumberOfThreads))]
		public int NumberOfThreads { get; set; } = 1;

		/// <summary>
		/// Configurations des limites de séries temporelles
		/// </summary>
		[DataMember(Name = "TimeSeriesBoundariesConfiguration")]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.TimeSeriesBoundariesConfiguration))]
		private EntityCollection<TimeSeriesBoundariesConfiguration> TimeSeriesBoundariesConfigurationCollection { get; set; } = new EntityCollection<TimeSeriesBoundariesConfiguration>();

		/// <summary>
		/// Configurations des limites liées aux polluants
		/// </summary>
		[DataMember(Name = "PollutantsBoundaryConfigurations")]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.PollutantsBoundaryConfiguration))]
		private EntityCollection<PollutantsBoundaryConfiguration> PollutantsBoundaryConfigurationsCollection { get; set; } = new EntityCollection<PollutantsBoundaryConfiguration>();

		/// <summary>
		/// Conditions intiales de cote des noeuds de stockage
		/// </summary>
		[DataMember(Name = "StorageWaterLevelInitialConditions")]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.StorageWaterLevelInitialConditions))]
		private EntityCollection<StorageWaterLevelInitialConditions> StorageWaterLevelInitialConditionsCollection { get; set; } = new EntityCollection<StorageWaterLevelInitialConditions>();

		/// <summary>
		/// Conditions intiales de concentration en polluant des noeuds de stockage
		/// </summary>
		[DataMember(Name = "StoragePollutantInitialConditions")]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.StoragePollutantConcentrationInitialConditions))]
		private EntityCollection<StoragePollutantInitialConditions> StoragePollutantInitialConditionsCollection { get; set; } = new EntityCollection<StoragePollutantInitialConditions>();

		#endregion Properties/Propriétés

		#region Constructors/Constructeurs

		/// <summary>
		/// Initialise une nouvelle instance de <see cref="SwmmModelRunConfiguration"/>.
		/// </summary>
		public SwmmModelRunConfiguration()
		{
			// DataContractSerializer does not run constructors, so this value and the property
			// initializers apply only to instances built in code, not to deserialized ones.
			HotstartSaveOffset = TimeSpan.Zero;
		}

		#endregion Constructors/Constructeurs

		#region Other/Autres

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="SwmmModelRunConfiguration"/> should ignore hydrauli routage.
		/// </summary>
		/// <value>
		///   <c>true</c> if ignore hydrauli routage; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.IgnoreHydraulicRouting))]
		public bool IgnoreHydraulicRoutage { get; set; } = false;

		/// <summary>
		/// Conditions intiales de concentration en polluant des noeuds de stockage
		/// </summary>
		public IList<StoragePollutantInitialConditions> StoragePollutantInitialConditions => StoragePollutantInitialConditionsCollection.Collection;

		/// <summary>
		/// Conditions intiales de cote des noeuds de stockage
		/// </summary>
		public IList<StorageWaterLevelInitialConditions> StorageWaterLevelInitialConditions => StorageWaterLevelInitialConditionsCollection.Collection;

		/// <summary>
		/// Configurations des limites de séries temporelles
		/// </summary>
		public IList<TimeSeriesBoundariesConfiguration> TimeSeriesBoundariesConfiguration => TimeSeriesBoundariesConfigurationCollection.Collection;

		/// <summary>
		/// Configurations des limites liées aux polluants
		/// </summary>
		public IList<PollutantsBoundaryConfiguration> PollutantsBoundaryConfigurations => PollutantsBoundaryConfigurationsCollection.Collection;

		/// <summary>
		/// Méthode de création d'une tâche liée à la configuration d'exécution
		/// </summary>
		/// <returns>Retourne une tâche.</returns>
		public override ITaskWithRunConfiguration CreateAssociatedTask()
		{
			// Each call builds a new task bound to this configuration; no task is cached.
			return new SwmmModelTask(this);
		}

		/// <inheritdoc />
		public override IOfflineSimulationTask CreateAssociatedOfflineTask()
		{
			return new SwmmModelTask(this);
		}

		/// <inheritdoc />
		protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
		{
			base.OnValidate(context);

			// Catchments are read once and reused for every rain configuration.
			var modelCatchments = Model.ModelStructure.GetAllCatchments();

			foreach (var rainBoundaryConfiguration in RainBoundaryConfigurations)
				ValidateRainBoundaryConfiguration(context, rainBoundaryConfiguration, modelCatchments);

			// Lists are passed as snapshots, so each validator works on the collection as it stood
			// when validation started.
			ValidateFlowBoundaryConfiguration(context, FlowBoundaryConfigurations.ToList());

			ValidateLevelBoundaryConfiguration(context, LevelBoundaryConfigurations.ToList());

			ValidatePollutantsBoundaryConfiguration(context, PollutantsBoundaryConfigurations.ToList());

			// Initial conditions are validated after all boundary inputs; errors are collected,
			// and none stops the checks that follow.
			ValidateInitialConditions(context);

			ValidateControlRules(context);
		}

		#endregion Other/Autres

		/// <summary>
		/// Checks for multiple declaration of control rule names.
		/// </summary>
		/// <param name="context">The context.</param>
		private void ValidateControlRules(IConfigurationVersionObjectValidationContext context)
		{
			// Only control rules whose parent is one of this configuration's rule groups are
			// checked; rules in other groups may reuse names.
			var parentGroups = ControlRuleGroups.Select(crg => crg.Id);

			// Names are compared exactly and case-sensitively; each duplicated name gives one
			// error however many rules share it.
			var controlRules = context
				.EntityStore
				.GetAll<ModelControlRuleBase>()
				.Where(mcrb => parentGroups.Contains(mcrb.Parent.Id))
				.GroupBy(r => r.Name)
				.Where(g => g.Count() > 1)
				.Select(g => g.Key);

			foreach (var duplicateControlRuleName in controlRules.ToList())
			{
				context.AddError(LocalizableString.FromFormatCurrentCulture(SwmmResources.ErrorControlRulesNameUsedMultipleTimes, duplicateControlRuleName));
			}
		}

		/// <summary>
		/// Validates the initial conditions.
		/// </summary>
		/// <param name="context">The context.</param>
		private void ValidateInitialConditions(IConfigurationVersionObjectValidationContext context)
		{
			foreach (var c in StorageWaterLevelInitialConditions)
				ValidateStorageWaterLevelInitialConditions(c, context);
			foreach (var c in StoragePollutantInitialConditions)
				ValidateStoragePollutantInitialCondition(c, context);
		}

		/// <summary>
		/// Validates the storage pollutant initial condition.
		/// </summary>
		/// <param name="conditions">The conditions.</param>
		/// <param name="context">The context.</param>
		private void ValidateStoragePollutantInitialCondition(StoragePollutantInitialConditions conditions, IConfigurationVersionObjectValidationContext context)
		{
			var modelNodes = Model.ModelStructure.GetAllNodes();
			// The cast needs the model to be a SwmmModel; any other model type throws
			// InvalidCastException.
			var modelPollutants = ((SwmmModel)Model).Pollutants.Select(p => p.Name);
			// Names are checked first and pollutants after, so errors for one condition set come
			// out grouped by kind, not by condition.
			foreach (string conditionName in conditions.Conditions.Select(condition => condition.Name))
			{
				// SingleOrDefault throws if two model nodes share the id; a missing node gives
				// null and an error, and a node that is not storage gives a different one.
				var node = modelNodes.SingleOrDefault(node => node.Id == conditionName);
				if (node is null)
					context.AddError(LocalizableString.FromFormatCurrentCulture(SwmmResources.ErrorStoragePollutantInitialConditionNodeDoesntExistInModel, conditionName));
				else if (node.Type != NodeType.Storage)
					context.AddError(LocalizableString.FromFormatCurrentCulture(SwmmResources.ErrorStoragePollutantInitialConditionNodeIsNotStorage, conditionName));
			}
			foreach (string conditionPollutant in conditions.Conditions.Select(condition => condition.Pollutant))
			{
				// A pollutant not in the model gives null here and one error per condition that
				// names it.
				var pollutant = modelPollutants.SingleOrDefault(p => p == conditionPollutant);
				if (pollutant is null)
					context.AddError(LocalizableString.FromFormatCurrentCulture(SwmmResources.ErrorStoragePollutantInitialConditionPollutantDoesntExistInModel, conditionPollutant));
			}
		}

		/// <summary>
		/// Validates the storage water level initial conditions.
		/// </summary>
		/// <param name="conditions">The conditions.</param>
		/// <param name="context">The context.</param>
		private void ValidateStorageWaterLevelInitialConditions(StorageWaterLevelInitialConditions conditions, IConfigurationVersionObjectValidationContext context)
		{
			var modelNodes = Model.ModelStructure.GetAllNodes();
			foreach (string conditionName in conditions.Conditions.Select(condition => condition.Name))
			{
				var node = modelNodes.SingleOrDefault(node => node.Id == conditionName);
				if (node is null)
					context.AddError(LocalizableString.FromFormatCurrentCulture(SwmmResources.ErrorStorageWaterLevelInitialConditionNodeDoesntExistInModel, conditionName));
				else if (node.Type != NodeType.Storage)
					context.AddError(LocalizableString.FromFormatCurrentCulture(SwmmResources.ErrorStorageWaterLevelInitialConditionNodeIsNotStorage, conditionName));
			}
		}

		/// <summary>
		/// Valide la configurations des limites liées aux polluants.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="pollutantsBoundaryConfigurations">List of pollutants boundary configurations.</param>
		private void ValidatePollutantsBoundaryConfiguration(IConfigurationVersionObjectValidationContext context, List<PollutantsBoundaryConfiguration> pollutantsBoundaryConfigurations)
		{
			// Conditions of all pollutant configurations are flattened, so the checks below span
			// every configuration.
			var pollutantBoundaryConditions = pollutantsBoundaryConfigurations.SelectMany(pbc => pbc.PollutantBoundaryConditions).ToList();

			// Each unknown node is reported once per use, so a missing node used twice gives two
			// errors.
			foreach (var nodeId in pollutantBoundaryConditions.Select(m => m.NodeId).ToList())
			{
				if (!Model.ModelStructure.ContainsNode(nodeId))
				{
					context.AddError(LocalizableString.FromFormatCurrentCulture(SwmmResources.ErrorPollutantBoundaryNodeDoesntExistInModel, nodeId));
				}
			}
			var usedPollutant = pollutantBoundaryConditions.Select(m => m.PollutantName).ToList();
			var modelPollutants = ((SwmmModel)Model).Pollutants.Select(p => p.Name);
			// Likewise, an unknown pollutant gets one error per condition that names it.
			foreach (var pollutant in usedPollutant)
			{
				if (!modelPollutants.Contains(pollutant))
				{
					context.AddError(LocalizableString.FromFormatCurrentCulture(SwmmResources.ErrorPollutantBoundaryPollutantDoesntExistInModel, pollutant));
				}
			}

			// The anonymous key compares node and pollutant by value, so only the same pollutant
			// on the same node counts as a duplicate; two pollutants on one node are allowed.
			var duplicateKeys = pollutantBoundaryConditions
				.GroupBy(c => new { NodeId = c.NodeId, PollutantName = c.PollutantName })
				.Where(g => g.Count() > 1)
				.Select(g => g.Key);

			foreach (var duplicateKey in duplicateKeys.ToList())
			{
				context.AddError(LocalizableString.FromFormatCurrentCulture(SwmmResources.ErrorPollutantBoundaryMultipleDeclaration, duplicateKey.NodeId, duplicateKey.PollutantName));
			}
		}

		/// <summary>
		/// Valide la configurations des limites de débit.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="flowBoundaryConfigurations">List of flow boundary configurations.</param>
		private void ValidateFlowBoundaryConfiguration(IConfigurationVersionObjectValidationContext context, List<FlowBoundaryConfiguration> flowBoundaryConfigurations)
		{
			// Node ids from every flow configuration's mapping and time series go into one list,
			// so a node used in two configurations, or in a mapping and a time series, is reported
			// as a duplicate.
			var allNodeIds = flowBoundaryConfigurations.SelectMany(fbc => fbc.Mapping.Select(m => m.NodeId)).ToList();

			var timeSeries = flowBoundaryConfigurations.Select(fbc => fbc.FlowBoundaryConditionalTimeSeries);

			foreach (var ts in timeSeries)
			{
				if (ts is not null)
				{
					foreach (var configTimeSeries in ts.TimeSeriesCollection)
					{
						// A time series entry may name several nodes separated by commas, and each
						// counts on its own; as no trimming is done, "N1, N2" adds " N2", which
						// differs from "N2".
						allNodeIds.AddRange(configTimeSeries.NodeId.Split(","));
					}
				}
			}

			// One error per duplicated id, however many times it appears; three uses of N1 give a
			// single error.
			var duplicateNodeIds = allNodeIds
				.GroupBy(x => x)
				.Where(g => g.Count() > 1)
				.Select(g => g.Key);

			foreach (var duplicateNodeId in duplicateNodeIds.ToList())
			{
				context.AddError(LocalizableString.FromFormatCurrentCulture(SwmmResources.ErrorFlowBoundaryConfigurationNodeMustBeNotBeMappedMoreThanOnce, duplicateNodeId));
			}
		}

		/// <summary>
		/// Valide la configurations des limites de niveau.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="levelBoundaryConfigurations">The list of level boundary configurations</param>
		private void ValidateLevelBoundaryConfiguration(IConfigurationVersionObjectValidationContext context, List<LevelBoundaryConfiguration> levelBoundaryConfigurations)
		{
			List<LevelBoundaryConfigurationTimeSeries> allLevelBoundaryConditionalTimeSeries = new();

			foreach (var levelBoundaryConfiguration in levelBoundaryConfigurations)
			{
				// Time series of all level configurations are pooled, so a node repeated across
				// configurations is reported too.
				allLevelBoundaryConditionalTimeSeries.AddRange(levelBoundaryConfiguration.LevelBoundaryConditionalTimeSeries.TimeSeriesCollection);
			}

			var duplicateNodeIds = allLevelBoundaryConditionalTimeSeries
				.GroupBy(x => x.NodeId)
				.Where(g => g.Count() > 1)
				.Select(g => g.Key);
			foreach (var duplicateNodeId in duplicateNodeIds.ToList())
			{
				context.AddError(LocalizableString.FromFormatCurrentCulture(SwmmResources.ErrorLevelBoundaryConfigurationNodeMustBeNotBeUsedMoreThanOnce, duplicateNodeId));
			}
		}

		/// <summary>
		/// Validates the rain boundary configuration.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="rainBoundaryConfiguration">The revision</param>
		/// <param name="modelCatchments">The model catchments.</param>
		private void ValidateRainBoundaryConfiguration(IConfigurationVersionObjectValidationContext context, RainBoundaryConfiguration rainBoundaryConfiguration, IEnumerable<Catchment> modelCatchments)
		{
			string separator = ",";

			var numberOfAssociationsPerCatchment = new Dictionary<Catchment, int>();
			// Both counters fill the same dictionary, so a catchment named once in the mapping and
			// once in a time series counts 2 and is reported as mapped more than once.
			numberOfAssociationsPerCatchment = VerifyNumberOfAssociationPerCatchmentForMapping(numberOfAssociationsPerCatchment, rainBoundaryConfiguration, modelCatchments);
			// Counts are kept per rain boundary configuration, so a catchment used once in each of
			// two configurations is not reported as duplicated.
			numberOfAssociationsPerCatchment = VerifyNumberOfAssociationPerCatchmentForTimeseries(numberOfAssociationsPerCatchment, rainBoundaryConfiguration, modelCatchments);

			var catchmentsNotfoundInRevision = new List<string>();

			// Each model catchment must end with exactly one association: missing ones are
			// gathered for a single error, and those with a count above 1 get one error each.
			foreach (var catchment in modelCatchments)
			{
				if (!numberOfAssociationsPerCatchment.ContainsKey(catchment))
					catchmentsNotfoundInRevision.Add(catchment.Id);
				else if (numberOfAssociationsPerCatchment[catchment] > 1)
				{
					context.AddError(LocalizableString
						.FromFormatCurrentCulture(SwmmResources.ErrorMappingMultipleCatchmentRainfallBoundary), catchment.Id ?? string.Empty);
				}
			}

			// All unmapped catchments share one error, joined by commas; with C1 and C3 unmapped
			// the value is "C1,C3".
			if (catchmentsNotfoundInRevision.Any())
			{
				context.AddError(LocalizableString
					.FromFormatCurrentCulture(SwmmResources.ErrorMappingCatchmentRainfallBoundaryNotFound), string.Join(separator, catchmentsNotfoundInRevision) ?? string.Empty);
			}
		}

		/// <summary>
		/// Verifies the number of association per catchment for mapping.
		/// </summary>
		/// <param name="numberOfAssociationsPerCatchment">The number of associations per catchment.</param>
		/// <param name="rainBoundaryConfiguration">The revision.</param>
		/// <param name="modelCatchments">The model catchments.</param>
		/// <returns>The dictionary associating catchment count of associations.</returns>
		private Dictionary<Catchment, int> VerifyNumberOfAssociationPerCatchmentForMapping(Dictionary<Catchment, int> numberOfAssociationsPerCatchment, RainBoundaryConfiguration rainBoundaryConfiguration, IEnumerable<Catchment> modelCatchments)
		{
			foreach (var mapping in rainBoundaryConfiguration.Mapping)
			{
				// Catchment ids absent from the model are skipped without an error; only model
				// catchments take part in the count.
				var matchedCatchment = modelCatchments.FirstOrDefault(c => c.Id == mapping.CatchmentId);

				if (matchedCatchment is not null)
				{
					if (numberOfAssociationsPerCatchment.ContainsKey(matchedCatchment))
						numberOfAssociationsPerCatchment[matchedCatchment]++;
					else
						numberOfAssociationsPerCatchment.Add(matchedCatchment, 1);
				}
			}
			return numberOfAssociationsPerCatchment;
		}

		/// <summary>
		/// Verifies the number of association per catchment for timeseries.
		/// </summary>
		/// <param name="numberOfAssociationsPerCatchment">The number of associations per catchment.</param>
		/// <param name="rainBoundaryConfiguration">The revision.</param>
		/// <param name="modelCatchments">The model catchments.</param>
		/// <returns>The dictionary associating catchment count of associations.</returns>
		private Dictionary<Catchment, int> VerifyNumberOfAssociationPerCatchmentForTimeseries(Dictionary<Catchment, int> numberOfAssociationsPerCatchment, RainBoundaryConfiguration rainBoundaryConfiguration, IEnumerable<Catchment> modelCatchments)
		{
			string separator = ",";
			// Null time series entries are skipped; each remaining entry may list several
			// catchments separated by commas.
			foreach (var ts in rainBoundaryConfiguration.Timeseries.Where(ts => ts is not null).ToList())
			{
				// Split does not trim, so "C1, C2" yields " C2", which matches no model catchment
				// and is skipped.
				var catchmentIds = ts.CatchmentId.Split(separator);
				for (int tsIndex = 0; tsIndex < catchmentIds.Length; tsIndex++)
				{
					var catchmentId = catchmentIds[tsIndex];
					var matchedCatchment = modelCatchments.FirstOrDefault(c => c.Id == catchmentId);

					if (matchedCatchment is not null)
					{
						if (numberOfAssociationsPerCatchment.ContainsKey(matchedCatchment))
							numberOfAssociationsPerCatchment[matchedCatchment]++;
						else
							numberOfAssociationsPerCatchment.Add(matchedCatchment, 1);
					}
				}
			}
			return numberOfAssociationsPerCatchment;
		}
	}
}
