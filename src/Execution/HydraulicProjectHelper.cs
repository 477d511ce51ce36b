/*
 * Prepares a SWMM project for a run by turning model entities and sampled data into project time
 * series, inflows, outfall boundaries, aerators, control rules and hot start values. Each public
 * extension method works on the project it is given and adds series through AddSerie, mostly only
 * when no series with that name exists yet, so series are shared by name. ProcessInflows collects
 * hydrology outputs and injection nodes per node into one InflowInputs, then ConvertToInflow
 * merges each node's flow inputs into one summed step series and builds pollutant series scaled by
 * ratio and, for mass, by flow. SetControlRules rebuilds the project's rule list from dynamic
 * hindcast and forecast rules, followed by matched pump group and local rules. Data queries here
 * use a one-minute step, except the PID setpoint query, which uses a zero step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Project;
using FendaVia.Influx.Swmm.Project.Model;
using FendaVia.Influx.TimeSeries;
using Outfall = FendaVia.Influx.Swmm.Project.Model.Outfall;
using Pollutant = FendaVia.Influx.Swmm.Entities.Pollutant;

namespace FendaVia.Influx.Swmm.Execution
{
	/// <summary>
	/// Stateless helper; the only shared value is the trace source, so calls keep no state between
	/// them beyond what they write into the project.
	/// </summary>
	public static class HydraulicProjectHelper
	{
		/// <summary>
		/// Name given to the hindcast rule builder; DefineControlRules compares the builder name
		/// with it to choose each rule's hindcast or forecast input.
		/// </summary>
		private const string HYD_RULE_HINDCAST = "HINDCAST";
		private const string HYD_RULE_FORECAST = "FORECAST";

		/// <summary>
		/// Receives the warnings and errors written by the hydrology mapping and rule building code
		/// below.
		/// </summary>
		private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

		/// <summary>
		/// Orders the samples by time before storing them, so callers may pass samples in any
		/// order. It does not look for an existing series of the same name; callers that need one
		/// series per name test project.TimeSeries first.
		/// </summary>
		public static void AddSerie( this SwmmProject project, string name, DataSample<double>[] samples )
		{
			var serie = new TimeSerie( name );
			var datas = samples.OrderBy( e => e.Time ).Select( e => new TimeSerieData( e.Time, e.Value ) ).ToArray();
			serie.SetNewDatasFromTimeSerieDatas( datas );

			project.TimeSeries.Add( serie );
		}

		/// <summary>
		/// Replaces project.ControlRules as a whole: any existing rule that is not matched by name
		/// to one of the model's pump group or local rules is left out of the new array.
		/// </summary>
		public static void SetControlRules( this SwmmProject project, IEnumerable<IEntityBase> entities, SwmmHydraulicModel model, DateTime start, DateTime end, DateTime forecastTime, CancellationToken token )
		{
			// Only rules whose parent is this model take part; rules with no parent are skipped.
			var ruleEntities = entities.OfType<Entities.ControlRule>().Where( e => e.Parent != null && e.Parent.Id == model.Id );

			var projectRules = new List<Project.Model.ControlRule>();

			//==> dynamic rules
			var dynamicRules = ruleEntities.OfType<RuleDynamic>().Where( r => r.ConditionIsVerified( forecastTime ) ).ToArray();
			// Dynamic rules come first in the resulting array, then pump group rules, then local
			// rules.
			projectRules.AddRange( project.BuildDynamicRules( start, end, forecastTime, dynamicRules, token ) );

			//==> PumpGroup & Local rules
			var ruleEntitiesSimple = new List<Entities.ControlRule>();
			ruleEntitiesSimple.AddRange( ruleEntities.OfType<RulePumpGroup>() );
			ruleEntitiesSimple.AddRange( ruleEntities.OfType<RuleLocal>() );
			foreach( var item in ruleEntitiesSimple )
			{
				// An existing project rule with the same name, compared without case, is kept in
				// place of one built from the entity text. SingleOrDefault throws if two project
				// rules share that name.
				var controlRule = project.ControlRules.SingleOrDefault( u => String.Equals( u.NameId, item.Name, StringComparison.InvariantCultureIgnoreCase ) );

				if( controlRule == null )
				{
					controlRule = new Project.Model.ControlRule( item.Rule );
				}

				projectRules.Add( controlRule );
			}

			project.ControlRules = projectRules.ToArray();
		}

		/// <summary>
		/// Hydrology inputs are added before the injection nodes to the same InflowInputs, so a
		/// node fed by both gets one summed flow series. The new inflows are appended to any
		/// already in the project.
		/// </summary>
		public static void ProcessInflows( this SwmmProject project, IEnumerable<IEntityBase> entities, SwmmHydraulicModel model, DateTime startTime, DateTime endTime, CancellationToken token )
		{
			var flowInputs = new InflowInputs();
			CreateHydrologyInflow( entities, flowInputs, model, project.ProjectNodes, token );

			if( model.InjectionNodes != null )
			{
				model.InjectionNodes.ForEach( injection => flowInputs.AddInput( injection ) );
			}

			var inflows = ConvertToInflow( project, startTime, endTime, flowInputs, token );
			project.Inflows.AddRange( inflows );
		}

		/// <summary>
		/// For each node with level injections, builds a TS_LEVEL_ series over the run window and
		/// makes the outfall of that name use it as a time series boundary.
		/// </summary>
		public static void ProcessInflowLevel( this SwmmProject project, SwmmHydraulicModel model, DateTime startTime, DateTime endTime, CancellationToken token )
		{
			var levelInputs = new InflowInputs();
			if( model.InjectionNodesLevels != null )
			{
				model.InjectionNodesLevels.ForEach( injection => levelInputs.AddInput( injection ) );
			}

			var levelsByNode = levelInputs.Inputs;
			foreach( var input in levelsByNode )
			{
				token.ThrowIfCancellationRequested();

				var serieName = $"TS_LEVEL_{input.NodeId}";

				// An existing series with this name is reused as it stands and is not sampled
				// again.
				var seriesCount = project.TimeSeries.Count( e => e.NameId == serieName );
				if( seriesCount == 0 )
				{
					var samples = GetSamplesFromInflow( input, startTime, endTime, token );
					if( samples.Length != 0 )
					{
						project.AddSerie( serieName, samples );
					}
				}

				// Matches by exact name among outfalls only; SingleOrDefault throws if two
				// outfalls share the name, and nodes that are not outfalls are left unchanged.
				var nodeAlreadyExists = project.ProjectNodes.OfType<Outfall>().SingleOrDefault( e => e.NameId == input.NodeId );
				if( nodeAlreadyExists != null )
				{
					nodeAlreadyExists.Type = Outfall.OutfallType.TIMESERIES;
					nodeAlreadyExists.TSName = serieName;
				}
			}
		}

		/// <summary>
		/// Adds the water temperature series once and creates the project's WaterTemperature
		/// section only when that series is added here. Then rebuilds the aerator list from the
		/// model's aerator inputs.
		/// </summary>
		public static void ProcessQuality( this SwmmProject project, SwmmHydraulicModel model, DateTime startTime, DateTime endTime, CancellationToken token )
		{
			if( model.WaterTemperatureTimeSeries != null )
			{
				var query = new ModelInputDataQuery( startTime, endTime, TimeSpan.FromMinutes( 1 ), true );
				var samples = model.WaterTemperatureTimeSeries.GetDataSamples( query );

				// The check is on Name, while the other methods check NameId.
				if( samples.Length != 0 && !project.TimeSeries.Any( e => e.Name == "WATER_TEMPERATURE" ) )
				{
					project.AddSerie( "WATER_TEMPERATURE", samples );

					project.WaterTemperature = new WaterTemperature();
				}
			}


			var aerators = new List<Aerator>();
			foreach( var myAerator in model.AeratorsInput )
			{
				token.ThrowIfCancellationRequested();

				var serieName = $"AERATOR_{myAerator.Node.Name}";

				var aerator = new Aerator()
				{
					NodeName = myAerator.Node.Name,
				};

				var query = new ModelInputDataQuery( startTime, endTime, TimeSpan.FromMinutes( 1 ), true );
				DataSample<double>[] samples = myAerator.GetDataSamples( query );

				// Aerators whose query returns no samples are left out of project.Aerators
				// entirely.
				if( samples.Length != 0 )
				{
					if( !project.TimeSeries.Any( e => e.Name == serieName ) )
					{
						project.AddSerie( serieName, samples );
					}

					aerator.TimeSeries = serieName;

					aerators.Add( aerator );
				}
			}

			// Replaces any aerators already on the project.
			project.Aerators = aerators.ToArray();
		}

		/// <summary>
		/// Writes initial depth and pollutant values into the hot start file for storage units that
		/// have forcing series. Throws NotSupportedException when storage units are given and the
		/// project also has subcatchments; an empty node array skips all work.
		/// </summary>
		public static void UpdateHotStartValue( this SwmmProject project, Entities.StorageUnit[] nodes, string hotStart, DateTime startTime, CancellationToken token )
		{
			var manager = new HotStartManager( hotStart, project );

			if( nodes.Length != 0 && project.Subcatchments.Length != 0 )
			{
				SwmmModule.SwmmTraceSource.TraceVerbose( SwmmResources.CatchmentNotSupportedInHotstart );
				throw new NotSupportedException( SwmmResources.CatchmentNotSupportedInHotstart );
			}

			var storedHeadForceNodes = nodes.Where( e => e.HeadForceTimeSeries != null );
			foreach( var node in storedHeadForceNodes )
			{
				token.ThrowIfCancellationRequested();

				// The query ends at startTime; only the last sample it returns is used.
				var query = new ModelInputDataQuery( startTime.AddSeconds( -1 ), startTime, TimeSpan.FromMinutes( 1 ), false );
				var sample = node.HeadForceTimeSeries.GetDataSamples( query, node.Name ).LastOrDefault();
				var isAvailable = sample != null && DataSampleHelper.IsValidAndNotMissing( sample );
				if( isAvailable && node.HeadForceTimeSeries is SwmmHotStartForcingInput )
				{
					var kind = node.HeadForceTimeSeries as SwmmHotStartForcingInput;
					// The sample must be newer than startTime minus MaxAgeing, strictly. For
					// example, with startTime 12:00 and MaxAgeing 30 minutes, a sample at 11:30 is
					// rejected and one at 11:31 is written. Other head forcing types have no age
					// limit.
					isAvailable &= startTime.Add( -kind.MaxAgeing ) < sample.Time;
				}

				if( isAvailable )
				{
					SwmmModule.SwmmTraceSource.TraceVerbose( StringHelper.FormatInvariantCulture( "writing depth value for node {0} : {1}", node.Name, sample.Value ) );
					manager.WriteNodeDepth( node.Name, sample.Value );
				}
			}

			var storedQualityForceNodes = nodes.Where( e => e.QualityForceTimeSeries != null );
			foreach( var node in storedQualityForceNodes )
			{
				token.ThrowIfCancellationRequested();

				var query = new ModelInputDataQuery( startTime.AddSeconds( -1 ), startTime, TimeSpan.FromMinutes( 1 ), false );
				foreach( var inputAsScalar in node.QualityForceTimeSeries )
				{
					var sample = inputAsScalar.GetDataSamples( query, node.Name ).LastOrDefault();

					// Unlike depth, every quality input is held to its own MaxAgeing limit.
					if( sample != null && DataSampleHelper.IsValidAndNotMissing( sample ) && sample.Time > startTime.Add( -inputAsScalar.MaxAgeing ) )
					{
						SwmmModule.SwmmTraceSource.TraceVerbose( StringHelper.FormatInvariantCulture( "writing quality value for node {0} : {1}", node.Name, sample.Value ) );
						manager.WriteNodePollutant( node.Name, inputAsScalar.Pollutant.Name, sample.Value );
					}
				}
			}
		}

		/// <summary>
		/// Builds one FLOW inflow per node plus one inflow per pollutant at that node. The flow
		/// samples computed here are reused by GetPollutionSamples to turn pollutant values into
		/// mass.
		/// </summary>
		internal static Inflow[] ConvertToInflow( SwmmProject project, DateTime startTime, DateTime endTime, InflowInputs flowInputs, CancellationToken token )
		{
			var inflows = new List<Inflow>();

			foreach( var input in flowInputs.Inputs )
			{
				token.ThrowIfCancellationRequested();

				var serieName = $"TS_{input.NodeId}";

				//get sample
				var flowSampleValues = GetSamplesFromInflow( input, startTime, endTime, token );

				var seriesCount = project.TimeSeries.Count( e => e.NameId == serieName );
				// An existing TS_ series with this name is kept; a new one is added only when
				// samples exist. The FLOW inflow below is created either way.
				if( seriesCount==0 && flowSampleValues.Length != 0 )
				{
					project.AddSerie( serieName, flowSampleValues );
				}

				var inflow = CreateInflow( input.NodeId, serieName, "FLOW", "FLOW" );

				inflows.Add( inflow );

				//==> Process Pollution
				var pollutionDico = input.Inputs
					.OfType<SwmmPollutantInjectionNodeInflow>()
					.Where( e => e.Pollutant != null )
					.GroupBy( e => e.Pollutant )
					.ToDictionary( e => e.Key, e => e.ToList() );

				foreach( var item in pollutionDico )
				{
					token.ThrowIfCancellationRequested();

					var injectionSamples = new List<DataSample<double>[]>();
					var inflowTypeInString = item.Value.First().InflowType == PollutantInflowType.Concentration ? "CONCEN" : "MASS";

					// Concentrations from two injections cannot be summed, but masses can. For
					// example, two concentration injections of the same pollutant at one node are
					// both switched to Mass, each sample becomes value × ratio × flow, and the two
					// series are summed into one MASS inflow.
					if( item.Value.Count > 1 )
					{
						//in this case 2 lines are not possible
						inflowTypeInString = "MASS";
						// This changes the injection objects themselves, and it must happen before
						// GetPollutionSamples, which branches on InflowType.
						item.Value.ForEach( e => e.InflowType = PollutantInflowType.Mass );
					}

					foreach( var injectionNode in item.Value )
					{
						token.ThrowIfCancellationRequested();

						var query = new ModelInputDataQuery( startTime, endTime, TimeSpan.FromMinutes( 1 ), true );
						query.RemoveConstantValues = injectionNode.RemoveConstantValue;
						query.UseDiscreteMode = injectionNode.UseDiscreteMode;
						var pollutionSamples = GetPollutionSamples( injectionNode, flowSampleValues, query );
						injectionSamples.Add( pollutionSamples );
					}

					var pollutionSeriename = $"TS_{input.NodeId}_{item.Key.Name}";

					//==> aggregate multiple series
					var pollutionSamplesAggregated = InfluxDataSampleHelper.AggregateTimeSeries( injectionSamples, AggregationFunction.Sum );
					// Samples the aggregation marks as missing are dropped. This series is added
					// without checking for an existing name.
					project.AddSerie( pollutionSeriename, pollutionSamplesAggregated.Where( s => DataSampleHelper.IsNotMissing( s ) ).ToArray() );

					var pollutionInflow = CreateInflow( input.NodeId, pollutionSeriename, inflowTypeInString, item.Key.Name );

					//process timeserie factors
					var defineTimeSerie = item.Value.FirstOrDefault( e => e.BaseLinePattern != null );
					// The baseline pattern and value go on the pollutant's inflow. Only the first
					// injection that has a pattern counts.
					if( defineTimeSerie != null )
					{
						pollutionInflow.BaselinePattern = defineTimeSerie.BaseLinePattern.Name;
						pollutionInflow.BaselineValue = defineTimeSerie.BaseLine;
					}

					inflows.Add( pollutionInflow );
				}
			}

			return inflows.ToArray();
		}

		/// <summary>
		/// Applies the injection's ratio to each sample. Concentration samples are returned as they
		/// are. Mass samples are multiplied by the flow sample at the same instant. For example,
		/// value 2, ratio 0.5 and flow 3 at the same time give 3.
		/// </summary>
		internal static DataSample<double>[] GetPollutionSamples( SwmmPollutantInjectionNodeInflow injectionNode, DataSample<double>[] flowSamples, ModelInputDataQuery query )
		{
			//==> Get Pollution
			var pollutionSamplesValueToStoreBefore = injectionNode.GetDataSamples( query, injectionNode.Node.UniqueIdentifier ).ToList();
			var ratio = injectionNode.Ratio;

			var samplesWithRatio = new List<DataSample<double>>();
			pollutionSamplesValueToStoreBefore.ForEach( sample =>
			{
				samplesWithRatio.Add( sample.DuplicateWithValue( sample.Value * ratio ) );
			} );

			if( injectionNode.InflowType == PollutantInflowType.Concentration )
			{
				//==> if type concentration no process
				return samplesWithRatio.ToArray();
			}

			//==> sinon need to by flowserie
			var samplesWithRatioAndFlow = new List<DataSample<double>>();
			// Mass requires exactly as many pollution samples as flow samples. Otherwise it throws
			// NotSupportedException, for example when there is no flow series at all but pollution
			// samples exist.
			if( samplesWithRatio.Count == flowSamples.Length )
			{
				foreach( var sample in samplesWithRatio )
				{
					// Times must match exactly; a pollution sample with no flow sample at its time
					// throws. SingleOrDefault also throws if the flow series has two samples at
					// one time.
					var flowSample = flowSamples.SingleOrDefault( e => e.Time == sample.Time );
					if( flowSample != null )
					{
						samplesWithRatioAndFlow.Add( sample.DuplicateWithValue( sample.Value * flowSample.Value ) );
					}
					else
					{
						throw new NotSupportedException( StringHelper.FormatInvariantCulture( SwmmResources.PollutionFlowStepMismatch, sample.Time, injectionNode.Node.UniqueIdentifier ) );
					}
				}
			}
			else
			{
				throw new NotSupportedException( StringHelper.FormatInvariantCulture( SwmmResources.PollutionFlowMismatch, injectionNode.Node.UniqueIdentifier ) );
			}

			return samplesWithRatioAndFlow.ToArray();
		}

		/// <summary>
		/// Unit and scale factors of 1 pass the series values through unchanged. parameterType is
		/// FLOW, CONCEN or MASS as chosen by ConvertToInflow.
		/// </summary>
		private static Inflow CreateInflow( string nodeId, string serieName, string parameterType, string parameter )
		{
			return new Inflow()
			{
				TimeserieName = serieName,
				ParamType = parameterType,
				Parameter = parameter,
				UnitFactor = 1.0,
				ScaleFactor = 1.0,
				NodeName = nodeId
			};
		}

		/// <summary>
		/// Adds the hydrology model's output flows, and optionally its pollutant series, as inputs
		/// to the nodes named in the model's catchment mappings. Nothing is added when the model
		/// has no hydrology model.
		/// </summary>
		private static void CreateHydrologyInflow( IEnumerable<IEntityBase> entities, InflowInputs flowInputs, SwmmHydraulicModel model, List<Project.Model.Node> nodes, CancellationToken token )
		{
			// A positive forecast horizon reads simulated hydrology data; zero or a negative value
			// reads observed data.
			var inputDataType = model.Forecast > TimeSpan.Zero ? ModelInputDataSamplesTypes.Simulated : ModelInputDataSamplesTypes.Observed;
			var hydrologyModel = model.HydrologyModel;
			if( hydrologyModel != null )
			{
				var isPollutionEnabled = false;
				if( hydrologyModel is SwmmHydrologicModel swmmHydrologicModel )
				{
					isPollutionEnabled = swmmHydrologicModel.EnablePollution;
				}

				var outputs = hydrologyModel.GetModelOutputs( entities );
				foreach( var injectionCatchment in model.CatchmentMappings )
				{
					token.ThrowIfCancellationRequested();

					//find matching hydrologymodeloutput by catchment code
					var output = outputs.FirstOrDefault( e => String.Equals( e.SubCatchmentTag, injectionCatchment.CatchmentId, StringComparison.OrdinalIgnoreCase ) );
					//find node that will receive hydrology flow
					var nodeMapping = nodes.FirstOrDefault( e => String.Equals( e.NameId, injectionCatchment.NodeId, StringComparison.OrdinalIgnoreCase ) );

					if( output != null && nodeMapping != null )
					{
						var addIn = new ModelScalarInput
						{
							TimeSeries = output.FlowTimeSeries,
							Aggregation = ModelInputAggregation.Sum,
							UseDefaultvalue = false,
							InputDataType = inputDataType
						};
						flowInputs.AddInput( nodeMapping.NameId, addIn );
					}
					else
					{
						// A mapping with no matching output or node adds no flow and only logs
						// this warning.
						TraceSource.TraceWarning( StringHelper.FormatCurrentCulture( SwmmResources.HydrologyCatchmentWrongMatching, hydrologyModel, injectionCatchment.CatchmentId ) );
					}

					if( isPollutionEnabled )
					{
						//get series for pollution
						if( nodeMapping != null && output != null && output.SubCatchment != null )
						{
							// Pollutants are taken from the entities whose parent is the hydrology
							// model, not this hydraulic model.
							var pollutants = entities.OfType<Pollutant>().Where( e => e.Parent != null ).Where( e => e.Parent.Id == hydrologyModel.Id );
							var subCatch = output.SubCatchment;

							foreach( var pollutant in pollutants )
							{
								token.ThrowIfCancellationRequested();

								// This cast is reached only when hydrologyModel matched
								// SwmmHydrologicModel above, because isPollutionEnabled stays
								// false otherwise.
								var timeSerie = ( (SwmmHydrologicModel)hydrologyModel ).GetPollutantSerie( subCatch, pollutant );
								if( timeSerie != null )
								{
									var node = new NodeSwmm { UniqueIdentifier = nodeMapping.NameId };

									// Each pollutant series enters as a concentration. It becomes
									// mass in ConvertToInflow only if the same pollutant has
									// another injection at this node.
									flowInputs.AddInput( new SwmmPollutantInjectionNodeInflow()
									{
										Node = node,
										Pollutant = pollutant,
										TimeSeries = timeSerie,
										InflowType = PollutantInflowType.Concentration,
										InputDataType = inputDataType
									} );
								}
							}
						}
						else
						{
							TraceSource.TraceWarning( StringHelper.FormatCurrentCulture( SwmmResources.MappingNotFound, injectionCatchment.CatchmentId, injectionCatchment.NodeId ) );
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds one flow series for a node by summing all its non-pollutant inputs on the union
		/// of their sample times. The result is not sorted by time; AddSerie sorts it, and
		/// GetPollutionSamples matches on time.
		/// </summary>
		internal static DataSample<double>[] GetSamplesFromInflow( InflowInput input, DateTime start, DateTime end, CancellationToken token )
		{
			var allSamples = new List<DataSample<double>>();
			var valueBySampleTime = new Dictionary<DateTime, double>();

			//process samples
			//	build baseline
			// Each input is held as a step function: its value stays until its next sample and is
			// added onto timestamps already collected from earlier inputs. For example, A has
			// 0:00=2 and 0:10=4, and B has 0:05=1. After B, 0:05 holds 1, and 0:10 becomes 5
			// because B's 1 is held past its last sample until the end.
			foreach( var modelInput in input.Inputs.Where( e => !( e is SwmmPollutantInjectionNodeInflow ) ) )
			{
				token.ThrowIfCancellationRequested();

				double ratio = 1.0;
				var query = new ModelInputDataQuery( start, end, TimeSpan.FromMinutes( 1 ), true );
				// Plain inputs use ratio 1; injection nodes bring their own ratio and query
				// options.
				if( modelInput is SwmmInjectionNode injection )
				{
					query.RemoveConstantValues = injection.RemoveConstantValue;
					query.UseDiscreteMode = injection.UseDiscreteMode;
					ratio = injection.Ratio;
				}

				var serieSamples = modelInput.GetDataSamples( query, input.NodeId );
				if( serieSamples.Any() )
				{
					var sampleValueByTimeFromInput = new Dictionary<DateTime, double>();
					serieSamples.ForEach( sample =>
					{
						// Dictionary.Add throws if one input returns two samples with the same
						// time.
						sampleValueByTimeFromInput.Add( sample.Time, sample.Value * ratio );
					} );

					//constant add before first value
					var firstValue = sampleValueByTimeFromInput.OrderBy( e => e.Key ).FirstOrDefault();
					//iterate
					//==> constant value until next

					foreach( var valueByTime in sampleValueByTimeFromInput )
					{
						token.ThrowIfCancellationRequested();

						//apply for older samples that are not set yet
						foreach( var time in valueBySampleTime.Keys.ToList() )
						{
							// Times strictly between the previous sample and this one get the
							// previous value; the previous sample's own time already holds it.
							// Times before this input's first sample get nothing from it.
							if( time > firstValue.Key && time < valueByTime.Key )    //stricly upper older sample. because at his time sample is already
							{
								//sample value already exist : add current ratio
								valueBySampleTime[time] += firstValue.Value;
							}
						}

						//current sample
						if( !valueBySampleTime.ContainsKey( valueByTime.Key ) )
						{
							valueBySampleTime.Add( valueByTime.Key, 0 );
						}

						valueBySampleTime[valueByTime.Key] += valueByTime.Value;

						firstValue = valueByTime;
					}

					//==> constant add end
					if( firstValue.Key < end )
					{
						//add last value if last sample is lover than end sample
						foreach( var time in valueBySampleTime.Keys.ToList() )
						{
							if( time > firstValue.Key && time < end ) //should not be equal : because current sample is already set
							{
								valueBySampleTime[time] += firstValue.Value;
							}
						}
					}
				}
			}

			valueBySampleTime.ForEach( x => allSamples.Add( InfluxDataSampleHelper.CreateRaw( x.Key, x.Value ) ) );

			return allSamples.ToArray();
		}

		/// <summary>
		/// Splits dynamic rules into a hindcast rule active until forecastTime and a forecast rule
		/// active from it. Both time conditions are offsets from startTime. For example, start
		/// 00:00, forecast 06:00 and end 12:00 give a hindcast rule ending at 6 h and a forecast
		/// rule starting at 6 h. An empty array returns no rules.
		/// </summary>
		internal static Project.Model.ControlRule[] BuildDynamicRules( this SwmmProject project, DateTime startTime, DateTime endTime, DateTime forecastTime, RuleDynamic[] rules, CancellationToken token )
		{
			var projectRules = new List<Project.Model.ControlRule>();

			if( rules.Length != 0 )
			{
				//hindcast
				var hindcastRules = rules.Where( e => e.HindcastInput != null );
				var startForecastInSecond = forecastTime - startTime;

				var hindCastControlRule = ControlRuleBuilder.CreateRule( HYD_RULE_HINDCAST ).AddEndTimeCondition( startForecastInSecond );
				// The arguments shift here: the hindcast window runs from startTime to
				// forecastTime, and the PID code treats its middle argument, startTime in this
				// call, as the window start.
				var hindCastrulesList = DefineControlRules( project, startTime, startTime, forecastTime, hindCastControlRule, hindcastRules, token );
				projectRules.AddRange( hindCastrulesList );

				//forecast
				if( endTime > forecastTime )
				{
					var forecastRules = rules.Where( e => e.ForecastInput != null );

					var forecastControlRule = ControlRuleBuilder.CreateRule( HYD_RULE_FORECAST ).AddStartTimeCondition( startForecastInSecond );
					var forecastRulesList = DefineControlRules( project, startTime, forecastTime, endTime, forecastControlRule, forecastRules, token );
					projectRules.AddRange( forecastRulesList );
				}
			}

			return projectRules.ToArray();
		}

		/// <summary>
		/// Adds a time series action to the shared builder for each non-PID rule and builds
		/// separate PID rules. The shared rule is then processed and placed first. Failures while
		/// reading a series are logged and rethrown as InvalidOperationException naming the rule,
		/// window type and link.
		/// </summary>
		private static Project.Model.ControlRule[] DefineControlRules( SwmmProject project, DateTime startTime, DateTime forecastTime, DateTime endTime, ControlRuleBuilder mainRule, IEnumerable<RuleDynamic> rules, CancellationToken token )
		{
			var projectRules = new List<Project.Model.ControlRule>();

			foreach( var rule in rules )
			{
				token.ThrowIfCancellationRequested();

				var input = mainRule.Name == HYD_RULE_HINDCAST ? rule.HindcastInput : rule.ForecastInput;

				if( input is IDynamicPIDRule )
				{
					var controlRulePID = CreatePIDRules( startTime, forecastTime, endTime, input, rule, mainRule.Name );
					projectRules.AddRange( controlRulePID );
				}
				else
				{
					var serieName = BuildSerieName( input, rule, mainRule.Name );

					//if not already exists create it
					if( !project.TimeSeries.Any( e => e.NameId == serieName ) )
					{
						try
						{
							// The series covers startTime to endTime, which for forecast is the
							// whole run rather than only the forecast part.
							var query = new ModelInputDataQuery( startTime, endTime, TimeSpan.FromMinutes( 1 ), true );
							query.RemoveConstantValues = true;
							query.UseDiscreteMode = input.UseDiscreteMode;
							var samples = input.GetScalarDataSamples( query, serieName );
							project.AddSerie( serieName, samples );
						}
						catch( Exception ex )
						{
							var extract = StringHelper.FormatInvariantCulture( "Rule : {0} - Type : {1} - Link : {2}", rule.Name, mainRule.Name, rule.AttachedLink.Name );
							var message = StringHelper.FormatInvariantCulture( SwmmResources.ErrorWritingControlRule, extract, ex.Message );
							TraceSource.TraceError( message );

							throw new InvalidOperationException( message );
						}
					}

					mainRule.AddTimeSeriesAction( rule.RuleType, rule.AttachedLink.Name, serieName );
				}
			}

			// When no action was added, CanProcess decides whether a bare rule is emitted at all.
			if( mainRule.CanProcess )
			{
				var ruleValue = mainRule.Process();
				ruleValue.RuleType = Project.Model.ControlRule.ControlRuleType.Dynamic; //elements builten with precedent functions are slightly different if hindcast or forecast. add common type now

				projectRules.Insert( 0, ruleValue );
			}

			return projectRules.ToArray();
		}

		/// <summary>
		/// Turns a setpoint series into consecutive PID rules, each active from one sample to the
		/// next. Example: window start 06:00 with startTime 00:00, and samples 05:50=1.2,
		/// 07:00=1.5, 08:00=1.8 give rule _0 from 6 h to 7 h with condition value 1.2, and rule _1
		/// from 7 h to 8 h with value 1.5.
		/// </summary>
		private static IEnumerable<Project.Model.ControlRule> CreatePIDRules( DateTime startTime, DateTime forecastTime, DateTime endTime, SwmmRuleInput input, RuleDynamic rule, string name )
		{
			var list = new List<Project.Model.ControlRule>();

			try
			{
				var pid = ( (IDynamicPIDRule)input ).PID;

				var query = new ModelInputDataQuery( startTime, endTime, TimeSpan.Zero, true );
				query.RemoveConstantValues = true;
				var samples = input.GetScalarDataSamples( query ).ToList();

				if( samples.Count > 0 )
				{
					//initial rule
					var start = forecastTime - startTime;

					// The setpoint in force at the window start is the last sample at or before
					// it. Without one, no rules are made.
					var sampleBeforeCurrent = samples.OrderBy( e => e.Time ).LastOrDefault( e => e.Time <= forecastTime );
					if( sampleBeforeCurrent != null )
					{
						var value = sampleBeforeCurrent.Value;

						int ruleIndex = 0;

						foreach( var sample in samples.Where( e => e.Time > forecastTime ) )
						{
							var end = sample.Time - startTime;

							var controlRule = ControlRuleBuilder.CreateRule( StringHelper.FormatInvariantCulture( "{0}_{1}_{2}", name, rule.AttachedLink.Name, ruleIndex ) ).AddStartTimeCondition( start ).AddEndTimeCondition( end );
							// Only depth and flow inputs add a condition; other PID input types
							// get time conditions and the PID action only.
							if( input is DynamicRuleInputDepth depthToAdd )
							{
								controlRule.AddDepthCondition( depthToAdd.Node.Name, value );
							}
							else if( input is DynamicRuleInputFlow flowToAdd )
							{
								controlRule.AddFlowCondition( flowToAdd.Link.Name, value );
							}

							controlRule.AddPIDAction( rule.RuleType, rule.AttachedLink.Name, pid.Proportional, pid.Integral, pid.Derivative );

							if( controlRule.CanProcess )
							{
								var ruleValue = controlRule.Process();
								ruleValue.RuleType = Project.Model.ControlRule.ControlRuleType.Dynamic; //elements builten with precedent functions are slightly different if hindcast or forecast. add common type now

								list.Add( ruleValue );

								value = sample.Value;
								ruleIndex++;
							}

							// The next rule starts where this one ends, even when this one could
							// not be processed.
							start = end;
						}
					}
				}
			}
			catch( Exception ex )
			{
				var extract = StringHelper.FormatInvariantCulture( "Rule : {0} - Type : {1} - Link : {2}", rule.Name, name, rule.AttachedLink.Name );
				var message = StringHelper.FormatInvariantCulture( SwmmResources.ErrorWritingPIDRule, extract, ex.Message );
				TraceSource.TraceError( message );

				throw new InvalidOperationException( message );
			}

			return list;
		}

		/// <summary>
		/// Names a rule series TS_{type}_{link}, adding the first input's series name when it has
		/// one, with spaces replaced by underscores. For example, FORECAST, link "P 1" and series
		/// "Level" give TS_FORECAST_P_1_Level.
		/// </summary>
		private static string BuildSerieName( SwmmRuleInput input, RuleDynamic rule, string ruleType )
		{
			var serieName = StringHelper.FormatInvariantCulture( "TS_{0}_{1}", ruleType, rule.AttachedLink.Name );
			if( input.Inputs.Count > 0 && input.Inputs[0].TimeSeries != null && !String.IsNullOrWhiteSpace( input.Inputs[0].TimeSeries.Name ) )
			{
				serieName = StringHelper.FormatInvariantCulture( "{0}_{1}", serieName, input.Inputs[0].TimeSeries.Name );
			}

			serieName = serieName.Replace( " ", "_" ); //espace robustness
			return serieName;
		}

		/// <summary>
		/// Builds a standalone series, sorted by time, from a rule input with constant values
		/// removed; it does not add the series to any project.
		/// </summary>
		private static TimeSerie BuildSerieWithSamples( SwmmRuleInput input, DateTime start, DateTime end, string name )
		{
			var serie = new TimeSerie() { Name = name, NameId = name };

			var query = new ModelInputDataQuery( start, end, TimeSpan.FromMinutes( 1 ), true );
			query.RemoveConstantValues = true;
			query.UseDiscreteMode = input.UseDiscreteMode;

			var dataSamples = input.GetScalarDataSamples( query ).ToList();
			var serieData = dataSamples.OrderBy( e => e.Time ).Select( sample => new TimeSerieData( sample.Time, sample.Value ) );
			serie.SetNewDatasFromTimeSerieDatas( serieData.ToArray() );

			return serie;
		}
	}
}
