/*
 * Sets up how SWMM entity types appear in UI forms, through a single Configure method that calls
 * IFormMetadataService once or more per type. Each registration starts with ForType, picks a
 * default field visibility, then chains Show, Hide and BeginGroup/EndGroup calls that list the
 * visible members and nest them under resource-named group headings. The class keeps no state, so
 * every effect lands in the service passed in. Where a chain is split across a local variable and
 * a second statement, the calls still run in the same order as one unbroken chain.
 */
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Scenario.Entities;
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.Swmm.Entities.Pollution;
using FendaVia.Influx.Swmm.Entities;
using Lordetro.Em2s.Configuration.Services;

namespace FendaVia.Influx.Swmm;

/// <summary>
/// Configure SWMM properties metadata for UI forms.
/// </summary>
[ExcludeFromCodeCoverage]
public class SwmmConfigurationFormBuilder : IFormMetadataBuilder
{
    /// <inheritdoc/>
    public void Configure(IFormMetadataService metadataService)
    {
        // metadataService goes through ValidationHelper before any ForType call, so no
        // registration starts before this check; the value it returns is discarded.
        _ = ValidationHelper.IsNotNull(metadataService);

        // RuleDynamic is registered with fields hidden by default, and only the two condition
        // members are listed, inside a Condition group.
        metadataService.ForType<RuleDynamic>(AllFieldsBehavior.HideAllByDefault)
            .BeginGroup(SwmmResources.Condition)
                .Show(e => e.ConditionTimeSeries)
                .Show(e => e.ConditionValue)
            .EndGroup();

        // A second ForType call on RuleDynamic, with the same hide-all behavior, lists the
        // hindcast and forecast inputs under a Forcing group.
        metadataService.ForType<RuleDynamic>(AllFieldsBehavior.HideAllByDefault)
            .BeginGroup(SwmmResources.Forcing)
                .Show(e => e.HindcastInput)
                .Show(e => e.ForecastInput)
            .EndGroup();

        // UseDiscreteMode is shown after EndGroup, so it sits outside the DefaultValue group, next
        // to Inputs, Aggregation and InterpolationType.
        metadataService.ForType<SwmmRuleInput>(AllFieldsBehavior.HideAllByDefault)
            .Show(e => e.Inputs)
            .Show(e => e.Aggregation)
            .Show(e => e.InterpolationType)
            .BeginGroup(SwmmResources.DefaultValue, false)
                .Show(e => e.UseDefaultvalue)
                .Show(e => e.DefaultValue)
                .Show(e => e.HoldTime)
            .EndGroup()
            .Show(e => e.UseDiscreteMode);

        // Only TimeSeries and InputDataType are listed for forcing inputs; every other member
        // stays under the hide-all default.
        metadataService.ForType<SwmmForcingInput>(AllFieldsBehavior.HideAllByDefault)
            .Show(e => e.TimeSeries)
            .Show(e => e.InputDataType);

        // SwmmPollutantInjectionNodeInflow is registered with hide-all behavior and no Show calls,
        // so this chain lists none of its members.
        metadataService.ForType<SwmmPollutantInjectionNodeInflow>(AllFieldsBehavior.HideAllByDefault);

        // global keeps the hydraulic-model builder after the GlobalSettings and SwmmSettings
        // groups are closed, so the chain can carry on in the next statement.
        var global = metadataService.ForType<SwmmHydraulicModel>(AllFieldsBehavior.HideAllByDefault)
            .BeginGroup(SwmmResources.GlobalSettings)
                .Show(e => e.UseBinaryOutput)
                .Show(e => e.Initialization)
                .Show(e => e.HindCastOffset)
                .Show(e => e.ForecastFilter)
                .Show(e => e.Forecast)
                .Show(e => e.InfluxScheduler)
                .Show(e => e.RunHistoryToKeep)
            .EndGroup()
            .BeginGroup(SwmmResources.SwmmSettings)
                .Show(e => e.ReportStep)
                .Show(e => e.RoutingStep)
                .Show(e => e.Timeout)
            .EndGroup();

        // Continues the SwmmHydraulicModel chain from global with Inputs and then Outputs, so
        // these groups follow the two groups opened above.
        _ = global.BeginGroup(SwmmResources.Inputs)
                .Show(e => e.Projection)
                .Show(e => e.HydrologyModel)
                .Show(e => e.WaterTemperatureTimeSeries)
                .Show(e => e.CatchmentMappings)
                .Show(e => e.InjectionNodes)
                .Show(e => e.InjectionNodesLevels)
                .Show(e => e.SwmmDryWeatherFlows)
                .Show(e => e.AeratorsInput)
            .EndGroup()
            .BeginGroup(SwmmResources.Outputs)
                .Show(e => e.SpatialOutputs)
            .EndGroup();

        // Catchment mappings get table mode in arrays, but no Show call under the hide-all
        // default.
        metadataService.ForType<HydraulicModelCatchmentMapping>(AllFieldsBehavior.HideAllByDefault)
            .UseTableModeInArray();

        // The spatial output type and its time series are the only members listed; the builder the
        // chain returns is dropped.
        _ = metadataService.ForType<SwmmSpatialHydraulicOuput>(AllFieldsBehavior.HideAllByDefault)
            .Show(e => e.OutputType)
            .Show(e => e.SpatialTimeSeries);

        // The hydrologic model repeats the hydraulic model's GlobalSettings members. Its
        // SwmmSettings list differs: TimeSeriesStep, DryStep and WetStep are added, and there is
        // no RoutingStep.
        metadataService.ForType<SwmmHydrologicModel>(AllFieldsBehavior.HideAllByDefault)
            .BeginGroup(SwmmResources.GlobalSettings)
                .Show(e => e.UseBinaryOutput)
                .Show(e => e.Initialization)
                .Show(e => e.HindCastOffset)
                .Show(e => e.ForecastFilter)
                .Show(e => e.Forecast)
                .Show(e => e.InfluxScheduler)
                .Show(e => e.RunHistoryToKeep)
            .EndGroup()
            .BeginGroup(SwmmResources.SwmmSettings)
                .Show(e => e.TimeSeriesStep)
                .Show(e => e.ReportStep)
                .Show(e => e.DryStep)
                .Show(e => e.WetStep)
                .Show(e => e.Timeout)
            .EndGroup()
            .BeginGroup(SwmmResources.Inputs)
                .Show(e => e.Catchment)
                .Show(e => e.TemperatureTimeSeries)
                .Show(e => e.RainfallModel)
                .Show(e => e.EnablePollution)
                .Show(e => e.UseNetRain)
                .Show(e => e.WashOffs)
            .EndGroup();

        // Pollution connectors are split into an Inputs group with the source members and a
        // Parameters group holding only MaxHistoryDepth.
        _ = metadataService.ForType<PollutionConnector>(AllFieldsBehavior.HideAllByDefault)
            .BeginGroup(SwmmResources.Inputs)
                .Show(e => e.Provider)
                .Show(e => e.TimeSeries)
                .Show(e => e.Catchment)
                .Show(e => e.Pollutant)
            .EndGroup()
            .BeginGroup(SwmmResources.Parameters)
                .Show(e => e.MaxHistoryDepth)
            .EndGroup();

        // A forecast filter shows only its Enable flag and its list of Inputs.
        metadataService.ForType<ForecastFilter>(AllFieldsBehavior.HideAllByDefault)
            .Show(e => e.Enable)
            .Show(e => e.Inputs);

        // Each forecast filter input shows only Period and Frequency.
        metadataService.ForType<ForecastFilterInput>(AllFieldsBehavior.HideAllByDefault)
            .Show(e => e.Period)
            .Show(e => e.Frequency);

        // Wash-off entries list the six members named below; every other member stays hidden.
        metadataService.ForType<WashOff>(AllFieldsBehavior.HideAllByDefault)
            .Show(e => e.Pollutant)
            .Show(e => e.Function)
            .Show(e => e.Coefficient)
            .Show(e => e.Exponent)
            .Show(e => e.CleaningEfficiency)
            .Show(e => e.BMPEfficicency);

        // PID settings show only the three gain members.
        metadataService.ForType<SwmmPID>(AllFieldsBehavior.HideAllByDefault)
            .Show(e => e.Proportional)
            .Show(e => e.Integral)
            .Show(e => e.Derivative);

        // SwmmModel starts from show-all. Inside Results, the six Hide calls come before the
        // Pollutants and Variables groups open. The chain leaves Results and Variables open, after
        // closing the inner Subcatchment group, when it is stored in swmmModel.
        var swmmModel = metadataService.ForType<SwmmModel>(AllFieldsBehavior.ShowAllByDefault)
            .BeginGroup(SwmmResources.GlobalSettings, false)
                .Show(e => e.Projection)
                .Show(e => e.ExecutableProfileName)
                .Show(e => e.AdditionalHotstartFilesSuffixes)
                .Show(e => e.WriteTimeSeriesInExternalFiles)
                .Show(e => e.ForceExportAllResults)
            .EndGroup()
            .BeginGroup(SwmmResources.Results)
                .Hide(e => e.FlowTimeSeries)
                .Hide(e => e.SpeedTimeSeries)
                .Hide(e => e.VolumeTimeSeries)
                .Hide(e => e.VolumePercentageTimeSeries)
                .Hide(e => e.LevelTimeSeries)
                .Hide(e => e.LevelPercentageTimeSeries)
            .BeginGroup(SwmmResources.Pollutants, false)
                .Show(e => e.Pollutants)
            .EndGroup()
            .BeginGroup(SwmmResources.Variables, false)
                .BeginGroup(SwmmResources.Subcatchment)
                    .Show(e => e.IsRunoffFlowEnabled)
                    .Show(e => e.IsRainfallRateEnabled)
                .Show(e => e.SubCatchmentPollutantSettings)
                .EndGroup();

        // The first of the three EndGroup calls after Link closes Link, the second closes
        // Variables and the third closes Results, all left open above. ModelisationResults then
        // shows LevelTimeSeries, FlowTimeSeries, SpeedTimeSeries and VolumeTimeSeries, which were
        // passed to Hide in Results. The performance series are listed after
        // BeginComputedSeriesGroup.
        _ = swmmModel.BeginGroup(SwmmResources.Node)
                    .Show(e => e.IsWaterDepthEnabled)
                    .Show(e => e.IsStoredWaterVolumeEnabled)
                    .Show(e => e.NodePollutantSettings)
                .EndGroup()
                .BeginGroup(SwmmResources.Link)
                    .Show(e => e.IsFlowEnabled)
                    .Show(e => e.IsSpeedEnabled)
                    .Show(e => e.IsVolumeEnabled)
                    .Show(e => e.IsCapacityEnabled)
                    .Show(e => e.LinkPollutantSettings)
                .EndGroup()
            .EndGroup()
            .EndGroup()
            .BeginGroup(SwmmResources.ModelisationResults)
                    .BeginGroup(SwmmResources.Subcatchment)
                        .Show(e => e.SubcatchmentRainfallRateTimeSeries)
                        .Show(e => e.SubcatchmentRunoffFlowTimeSeries)
                        .Show(e => e.SubcatchmentPollutantsTimeSeries)
                .EndGroup()
                .BeginGroup(SwmmResources.Node)
                        .Show(e => e.LevelTimeSeries)
                        .Show(e => e.NodeStoredWaterVolumeTimeSeries)
                        .Show(e => e.NodePollutantsTimeSeries)
                .EndGroup()
                .BeginGroup(SwmmResources.Link)
                        .Show(e => e.FlowTimeSeries)
                        .Show(e => e.SpeedTimeSeries)
                        .Show(e => e.VolumeTimeSeries)
                        .Show(e => e.LinkCapacityTimeSeries)
                        .Show(e => e.LinkPollutantsTimeSeries)
                .EndGroup()
            .EndGroup()
            .BeginComputedSeriesGroup()
            .Show(e => e.PerformanceSetupInputsTimeSeries)
            .Show(e => e.PerformanceExecuteModelTimeSeries)
            .Show(e => e.PerformanceReadResultsTimeSeries)
            .Show(e => e.PerformanceSaveResultsTimeSeries);

        // On a SwmmBranch only SpeedTimeSeries is listed, inside a ModelResults group.
        metadataService.ForType<SwmmBranch>(AllFieldsBehavior.HideAllByDefault)
            .BeginGroup(SwmmResources.ModelResults)
            .Show(e => e.SpeedTimeSeries)
            .EndGroup();

        // Level boundary configurations show only their conditional time series.
        metadataService.ForType<SwmmLevelBoundaryConfiguration>(AllFieldsBehavior.HideAllByDefault)
            .Show(e => e.LevelBoundaryConditionalTimeSeries);

        // This ForType call passes no field behavior, unlike the others, so its default decides
        // what is visible beyond Name and IsEnabled.
        _ = metadataService.ForType<PollutantSetting>()
            .UseTableModeInArray()
            .Show(e => e.Name)
            .Show(e => e.IsEnabled);

        // Pollutant variable settings use table mode and show-all, with the pollutant name and
        // concentration flag also listed.
        _ = metadataService.ForType<PollutantVariableSetting>(AllFieldsBehavior.ShowAllByDefault)
            .UseTableModeInArray()
            .Show(e => e.PollutantName)
            .Show(e => e.IsPollutantsConcentrationEnabled);

        // Same pattern as the pollutant variable settings, for the wash-off concentration flag.
        _ = metadataService.ForType<WashoffVariableSetting>(AllFieldsBehavior.ShowAllByDefault)
            .UseTableModeInArray()
            .Show(e => e.PollutantName)
            .Show(e => e.IsWashoffConcentrationEnabled);

        // The run configuration groups its time parameters and global settings. The boundary and
        // initial-condition collections are shown after the last EndGroup, so they stay outside
        // any group.
        metadataService.ForType<SwmmModelRunConfiguration>(AllFieldsBehavior.ShowAllByDefault)
            .BeginGroup(SwmmResources.TimeParameters, false)
                .Show(e => e.InfluxScheduler)
                .Show(e => e.Initialization)
                .Show(e => e.Hindcast)
                .Show(e => e.Forecast)
                .Show(e => e.ResultsTimeStep)
                .Show(e => e.Timeout)
            .EndGroup()

            .BeginGroup(SwmmResources.GlobalSettings, false)
                .Show(e => e.RunHistoryToKeep)
                .Show(e => e.UseBinaryResultsFiles)
                .Show(e => e.NumberOfThreads)
                .Show(e => e.IgnoreHydraulicRoutage)
            .EndGroup()
            .Show(e => e.ControlRuleGroups)
            .Show(e => e.RainBoundaryConfigurations)
            .Show(e => e.FlowBoundaryConfigurations)
            .Show(e => e.LevelBoundaryConfigurations)
            .Show(e => e.TimeSeriesBoundariesConfiguration)
            .Show(e => e.PollutantsBoundaryConfigurations)
            .Show(e => e.StorageWaterLevelInitialConditions)
            .Show(e => e.StoragePollutantInitialConditions);

        // A time-series boundary configuration lists its name, its mixed input and its conditional
        // time series under show-all.
        metadataService.ForType<TimeSeriesBoundariesConfiguration>(AllFieldsBehavior.ShowAllByDefault)
            .Show(e => e.Name)
            .Show(e => e.ModelMixedInput)
            .Show(e => e.ConditionalTimeSeries);

        // The pollutants boundary configuration lists only its collection of conditions.
        metadataService.ForType<PollutantsBoundaryConfiguration>(AllFieldsBehavior.ShowAllByDefault)
            .Show(e => e.PollutantBoundaryConditions);

        // Each pollutant boundary condition lists the node, the pollutant, the type, the scaling
        // factor and its input series.
        metadataService.ForType<PollutantBoundaryCondition>(AllFieldsBehavior.ShowAllByDefault)
            .Show(e => e.NodeId)
            .Show(e => e.PollutantName)
            .Show(e => e.Type)
            .Show(e => e.ScalingFactor)
            .Show(e => e.ModelMixedInput)
            .Show(e => e.ConditionalTimeSeries);

        // The water-level initial conditions list only their Conditions member.
        metadataService.ForType<StorageWaterLevelInitialConditions>(AllFieldsBehavior.ShowAllByDefault)
            .Show(e => e.Conditions);

        // The pollutant initial conditions also list only Conditions. This is the last
        // registration in Configure.
        metadataService.ForType<StoragePollutantInitialConditions>(AllFieldsBehavior.ShowAllByDefault)
            .Show(e => e.Conditions);
    }
}
