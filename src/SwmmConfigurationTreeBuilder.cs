/*
 * Registers where SWMM entities appear in the configurator tree. Configure first adds one
 * container node under the models node that holds hydraulic, hydrologic and combined SWMM models.
 * It then declares, for each parent type, which child types are shown beneath it. Children of
 * SwmmModel are grouped into named folders for run settings, results, branches, boundary
 * conditions, control rule groups and initial conditions, while control rule groups list valve,
 * weir and pump rules directly. Hydraulic models get folders for network elements, rules,
 * patterns, curves and pollution data, and hydrologic models get subcatchments, outputs and
 * pollutants.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Scenario.Entities;
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.Swmm.Entities;
using Lordetro.Em2s.Configuration.Services.ConfigurationTree;
using Lordetro.Em2s.Configuration.Services;
using FendaVia.Em2s.TimeSeries;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.Swmm;

/// <summary>
/// Instanciates a configuration tree with all Swmm configuration objects
/// </summary>
[ExcludeFromCodeCoverage]
public class SwmmConfigurationTreeBuilder : IConfigurationTreeServiceBuilder
{
    #region IConfigurationTreeServiceBuilder implementation

    ///<inheritdoc />
    public void Configure(IConfigurationTreeService treeService)
    {
        // Checks the service argument before any node is created or added to the tree.
        ValidationHelper.IsNotNull(treeService);

        // Swmm Folder for configuration of Swmm elements
        var models = treeService.GetModelsNode();
        // One container node accepts three entity types: SwmmHydraulicModel through the generic
        // argument, plus SwmmHydrologicModel and SwmmModel, so all SWMM model kinds share a single
        // folder with hierarchical mode switched off. The display name is passed as a localizable
        // reference to the resource, while the plain name takes the resource text as read when
        // this runs.
        var swmmModelsNode = EntityContainerNode.Create<SwmmHydraulicModel>()
            .WithEntityType(typeof(SwmmHydrologicModel))
            .WithEntityType(typeof(SwmmModel))
            .WithHierarchicalMode(false)
            .WithDisplayName(LocalizableString.FromResource(() => SwmmResources.LabelSwmmModel))
            .WithName(SwmmResources.LabelSwmmModel).Build();
        // Attaches the container beneath the existing models node, using that node's Id as the
        // parent key.
        treeService.AddNode(swmmModelsNode, models.Id);

        // HierarchyForType returns the hierarchy entry for a parent type; the chained calls below
        // register which child types appear under it.
        var swmmModelContainer = treeService.HierarchyForType<SwmmModel>();

        // Each AddChildInHierarchyAsFolder call names a child type and the localized folder label
        // it is grouped under, given as resource type plus property name. The chain's final value
        // is not needed and is discarded.
        _ = swmmModelContainer
            .AddChildInHierarchyAsFolder<SwmmModelRunConfiguration>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.RunConfiguration)))
            .AddChildInHierarchyAsFolder<KeyValueTableTimeSeries>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Results)))
            .AddChildInHierarchyAsFolder<SwmmBranch>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.SwmmBranchFolder)))
            .AddChildInHierarchyAsFolder<RainBoundaryConfiguration>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.RainfallBoundariesConditionsFolder)))
            .AddChildInHierarchyAsFolder<TimeSeriesBoundariesConfiguration>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.TimeSeriesBoundariesConditionsFolder)))
            .AddChildInHierarchyAsFolder<SwmmLevelBoundaryConfiguration>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.LevelBoundariesConditionsFolder)))
            .AddChildInHierarchyAsFolder<SwmmFlowBoundaryConfiguration>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.InflowBoundariesConditionsFolder)))
            .AddChildInHierarchyAsFolder<PollutantsBoundaryConfiguration>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.PollutantsBoundariesConditionsFolder)))
            .AddChildInHierarchyAsFolder<SwmmModelControlRuleGroup>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.ControlRulesFolder)))
            .AddChildInHierarchyAsFolder<StorageWaterLevelInitialConditions>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.StorageLevelInitialConditionsFolder)))
            .AddChildInHierarchyAsFolder<StoragePollutantInitialConditions>(LocalizableString.FromResource(typeof(SwmmResources),
                nameof(SwmmResources.StoragePollutantConcentrationInitialConditionsFolder)));

        // SwmmModelControlRuleGroup, added above as a folder child of SwmmModel, gets its own
        // hierarchy here so that rule groups can hold rules.
        var swmmModelControlRuleGroupContainer = treeService.HierarchyForType<SwmmModelControlRuleGroup>();

        // Rules are added with AddChildInHierarchy and a Type rather than as folders, so no folder
        // label is supplied for them.
        _ = swmmModelControlRuleGroupContainer
            .AddChildInHierarchy(typeof(SwmmValveControlRule))
            .AddChildInHierarchy(typeof(SwmmWeirControlRule))
            .AddChildInHierarchy(typeof(SwmmPumpControlRule));

        // The hydraulic model carries the network itself: nodes, links, cross sections and
        // transects, scalar inputs, the rule types, patterns, curves, pump groups, subcatchments
        // and pollutants.
        var swmmHydraulicModelContainer = treeService.HierarchyForType<SwmmHydraulicModel>();

        _ = swmmHydraulicModelContainer
            .AddChildInHierarchyAsFolder<NodeSwmm>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Nodes)))
            .AddChildInHierarchyAsFolder<Outlet>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Outlet)))
            .AddChildInHierarchyAsFolder<SwmmWeir>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Weir)))
            .AddChildInHierarchyAsFolder<Pump>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Pump)))
            .AddChildInHierarchyAsFolder<Raingage>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Raingage)))
            .AddChildInHierarchyAsFolder<Orifice>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Orifice)))
            .AddChildInHierarchyAsFolder<XSection>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.XSection)))
            .AddChildInHierarchyAsFolder<Transect>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Transect)))
            .AddChildInHierarchyAsFolder<Conduit>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Conduit)))
            .AddChildInHierarchyAsFolder<SwmmScalarInput>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Inputs)))

            // Rule
            .AddChildInHierarchyAsFolder<RuleLocal>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.RuleLocal)))
            .AddChildInHierarchyAsFolder<RulePumpGroup>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.RulePumpGroup)))
            .AddChildInHierarchyAsFolder<OutletRule>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.OutletRule)))
            .AddChildInHierarchyAsFolder<WeirRule>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.WeirRule)))
            .AddChildInHierarchyAsFolder<PumpRule>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.PumpRule)))
            .AddChildInHierarchyAsFolder<OrificeRule>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.OrificeRule)))
            .AddChildInHierarchyAsFolder<Pattern>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Pattern)))
            .AddChildInHierarchyAsFolder<Curve>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Curve)))
            .AddChildInHierarchyAsFolder<PumpGroup>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.PumpGroup)))
            .AddChildInHierarchyAsFolder<Subcatchment>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Subcatchment)))
            .AddChildInHierarchyAsFolder<Pollutant>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Pollutant)));

        // Subcatchment and Pollutant are registered here as well as under the hydraulic model,
        // with the same resource labels, so both model kinds show them; HydrologyModelOutput
        // appears only here.
        var swmmHydrologicModelContainer = treeService.HierarchyForType<SwmmHydrologicModel>();

        _ = swmmHydrologicModelContainer
            .AddChildInHierarchyAsFolder<Subcatchment>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Subcatchment)))
            .AddChildInHierarchyAsFolder<HydrologyModelOutput>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Outputs)))
            .AddChildInHierarchyAsFolder<Pollutant>(LocalizableString.FromResource(typeof(SwmmResources), nameof(SwmmResources.Pollutant)));
    }

    #endregion
}
