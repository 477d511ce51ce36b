/*
 * Builds SwmmModel, run configuration and boundary entities in memory, registers them with
 * TestRuntime.Start, then checks what SaveEntities creates and what Validate reports for them.
 * Saving should create one result series for each enabled setting. It should also fill the
 * pollutant settings from the model's pollutant list and keep the existing series on a second
 * save. Validation should report a missing definition, duplicated suffixes, obsolete series,
 * control rule names used twice, and level boundaries placed on a wrong or unknown node.
 * NetworkModel supplies a small imported structure that the rule and boundary checks can look
 * nodes and links up in.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.TimeSeries;
using Xunit;

namespace FendaVia.Influx.Swmm.Tests;

/// <summary>
/// The platform saves and validates a SwmmModel, its run configuration and the run's boundaries and rules (J3).
/// </summary>
public class SwmmModelSaveAndValidationTests
{
    [Fact]
    public void SaveCreatesTheResultSeriesOfTheEnabledSettings()
    {
        // The four quantities are used by index in the assertions: 0 for flow, 1 for water depth,
        // 2 for capacity and 3 for pollutant concentration; each mnemonic doubles as its name.
        var quantities = new[] { "FLOW_RATE", "FREE_SURFACE_ELEVATION", "DENSITY", "GENERIC_CONCENTRATION" }
            .Select(mnemonic => new Quantity { Name = mnemonic, Mnemonic = mnemonic }).ToArray();
        // Speed and subcatchment runoff are not enabled, so their series are expected to stay null
        // after saving.
        var model = new SwmmModel { Name = "Network", InpFileContent = "[TITLE]", IsFlowEnabled = true, IsWaterDepthEnabled = true, IsCapacityEnabled = true };
        model.Pollutants.Add(new PollutantSetting { Name = "TSS", IsEnabled = true });
        // Lead is enabled but has no node setting here, so saving is expected to add one for it
        // with concentration switched off.
        model.Pollutants.Add(new PollutantSetting { Name = "Lead", IsEnabled = true });
        model.NodePollutantSettings.Add(new PollutantVariableSetting("TSS") { IsPollutantsConcentrationEnabled = true });
        var runtime = TestRuntime.Start([model, .. quantities]);

        runtime.SaveEntities(model);

        Assert.Equal((SwmmResources.IsFlowEnabled, quantities[0], model), (model.FlowTimeSeries.Name, model.FlowTimeSeries.Quantity, model.FlowTimeSeries.Parent));
        Assert.Equal((SwmmResources.IsWaterDepthEnabled, quantities[1]), (model.LevelTimeSeries.Name, model.LevelTimeSeries.Quantity));
        Assert.Equal((SwmmResources.IsCapacityEnabled, quantities[2]), (model.LinkCapacityTimeSeries.Name, model.LinkCapacityTimeSeries.Quantity));
        Assert.Null(model.SpeedTimeSeries);
        Assert.Null(model.SubcatchmentRunoffFlowTimeSeries);
        var concentration = Assert.Single(model.NodePollutantsTimeSeries);
        Assert.Equal((SwmmResources.PollutantConcentration + " - TSS", quantities[3]), (concentration.Name, concentration.Quantity));
        Assert.Empty(model.LinkPollutantsTimeSeries);
        // The node settings follow the order of the Pollutants list, with the added Lead entry
        // after the existing TSS entry.
        Assert.Equal(new[] { ("TSS", true), ("Lead", false) }, model.NodePollutantSettings.Select(s => (s.PollutantName, s.IsPollutantsConcentrationEnabled)));
        Assert.Equal(new[] { "TSS", "Lead" }, model.SubCatchmentPollutantSettings.Select(s => s.PollutantName));

        // The series instance is kept so the second save can be checked to reuse it instead of
        // creating a new one.
        var flow = model.FlowTimeSeries;
        runtime.SaveEntities(model);

        Assert.Same(flow, model.FlowTimeSeries);
        Assert.Single(model.NodePollutantsTimeSeries);
        // Errors holds warnings as well as errors, so an empty list means the saved model is fully
        // consistent.
        Assert.Empty(runtime.Validate(model).Errors);
    }

    [Fact]
    public void ModelValidationReportsMissingDefinitionAndObsoleteSeries()
    {
        // There is no InpFileContent, and the same suffix is given twice; each is expected to
        // raise one error.
        var model = new SwmmModel { Name = "Network", IsFlowEnabled = true, AdditionalHotstartFilesSuffixes = ["_a", "_a"] };
        model.Pollutants.Add(new PollutantSetting { Name = "TSS", IsEnabled = true });
        model.NodePollutantSettings.Add(new PollutantVariableSetting("TSS") { IsPollutantsConcentrationEnabled = true });
        var runtime = TestRuntime.Start(model);
        runtime.SaveEntities(model);
        // Switching flow and TSS off after the save leaves their saved series behind, and these
        // are expected to come back as warnings.
        model.IsFlowEnabled = false;
        model.Pollutants[0].IsEnabled = false;

        var errors = runtime.Validate(model).Errors;

        // Exactly two entries have error severity: the missing definition and the duplicated
        // suffix.
        Assert.Equal(new[] { ObjectValidationErrorType.Error, ObjectValidationErrorType.Error },
            errors.Where(e => e.Type == ObjectValidationErrorType.Error).Select(e => e.Type));
        Assert.Contains(errors, e => e.Message == SwmmResources.ErrorModelDefinitionRequired);
        Assert.Contains(errors, e => e.Message == SwmmResources.ErrorAdditionalFileSuffixDuplicated.Replace("{0}", "_a"));
        // The text before the first colon of each warning names the obsolete series property, with
        // the node pollutant series reported before the flow series.
        Assert.Equal(new[] { "NodePollutantsTimeSeries", "FlowTimeSeriesReference" },
            errors.Where(e => e.Type == ObjectValidationErrorType.Warning).Select(e => e.Message.Split(':')[0]));
    }

    [Fact]
    public void RunConfigurationValidationReportsControlRuleNamesUsedTwice()
    {
        var model = NetworkModel();
        var group = new SwmmModelControlRuleGroup { Name = "Rules" };
        var runConfiguration = new SwmmModelRunConfiguration { Name = "Forecast", Model = model, ControlRuleGroups = [group] };
        // A weir rule and a pump rule share the name "Gate" in one group, so the clash is expected
        // across rule types; "Pump" is used once and raises nothing.
        var runtime = TestRuntime.Start(model, runConfiguration, group,
            new SwmmWeirControlRule { Name = "Gate", Parent = group, LinkToRegulate = "W1" },
            new SwmmPumpControlRule { Name = "Gate", Parent = group, LinkToRegulate = "P1" },
            new SwmmPumpControlRule { Name = "Pump", Parent = group, LinkToRegulate = "P1" });

        var error = Assert.Single(runtime.Validate(runConfiguration).Errors);

        Assert.Equal(SwmmResources.ErrorControlRulesNameUsedMultipleTimes.Replace("{0}", "Gate"), error.Message);
    }

    [Fact]
    public void LevelBoundaryIsOnlyAllowedOnOutfalls()
    {
        var model = NetworkModel();
        var runConfiguration = new SwmmModelRunConfiguration { Name = "Forecast", Model = model };
        var boundary = new SwmmLevelBoundaryConfiguration { Name = "Sea", Parent = runConfiguration };
        // O1 is an outfall in NetworkModel and passes, while J1 is a junction and produces the
        // single error.
        boundary.LevelBoundaryConditionalTimeSeries.TimeSeriesCollection.Add(new LevelBoundaryConfigurationTimeSeries { NodeId = "O1" });
        boundary.LevelBoundaryConditionalTimeSeries.TimeSeriesCollection.Add(new LevelBoundaryConfigurationTimeSeries { NodeId = "J1" });
        var runtime = TestRuntime.Start(model, runConfiguration, boundary);

        var error = Assert.Single(runtime.Validate(boundary).Errors);

        Assert.Equal((ObjectValidationErrorType.Error, SwmmResources.LevelBoundaryConditionWithWrongNodeTypeError.Replace("{0}", "J1")), (error.Type, error.Message));
        // A boundary with no parent run configuration reports only that the model is missing.
        Assert.Equal(SwmmResources.LevelBoundaryConditionWithoutModel, Assert.Single(runtime.Validate(new SwmmLevelBoundaryConfiguration { Name = "Alone" }).Errors).Message);
        var river = new SwmmLevelBoundaryConfiguration { Name = "River", Parent = runConfiguration };
        river.LevelBoundaryConditionalTimeSeries.TimeSeriesCollection.Add(new LevelBoundaryConfigurationTimeSeries { NodeId = "X1" });
        // A node id absent from the structure gives the not-found message instead of the
        // wrong-type message.
        Assert.Equal(SwmmResources.NotFoundNode.Replace("{0}", "X1"), Assert.Single(runtime.Validate(river).Errors).Message);
    }

    private static SwmmModel NetworkModel()
    {
        var structure = new HydraulicModelStructure();
        // Two nodes and two links are supplied, and the third collection is left empty.
        structure.SetModel(
            [new Node { Id = "J1", Type = NodeType.Junction }, new Node { Id = "O1", Type = NodeType.Outfalls }],
            [new Link { Id = "W1", Type = LinkType.Weir }, new Link { Id = "P1", Type = LinkType.Pump }],
            []);
        var model = new SwmmModel { Name = "Network" };
        // The imported structure is where validation looks up node types and link ids.
        model.ImportModel(structure);
        return model;
    }
}
