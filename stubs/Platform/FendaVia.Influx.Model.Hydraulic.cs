// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.Model.Hydraulic.
using System.Collections.ObjectModel;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Configuration.Service;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Model.Hydraulic.Execution;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Configuration.Services;

namespace FendaVia.Influx.Model.Hydraulic;

/// <summary>
/// Base of the ways a control rule forces its link.
/// </summary>
public abstract class ForcingRuleBase : InfluxEntity
{
    /// <summary>
    /// Gets or sets the series of the forced values (position, opening percentage, set point or pump setting); each
    /// sample holds until the next one.
    /// </summary>
    public ScalarTimeSeries TimeSeries { get; set; }
}

/// <summary>
/// Forces the absolute position (level) of a gate.
/// </summary>
public class AbsolutePositionForcingRule : ForcingRuleBase
{
}

/// <summary>
/// Regulates the flow through a link.
/// </summary>
public class FlowRegulationForcingRule : ForcingRuleBase
{
    /// <summary>
    /// Gets or sets the PID terms of the regulation.
    /// </summary>
    public PidParameters Pid { get; set; } = new PidParameters();
}

/// <summary>
/// Forces the opening percentage of a gate.
/// </summary>
public class OpeningPercentageForcingRule : ForcingRuleBase
{
}

/// <summary>
/// Regulates the water level at a node.
/// </summary>
public class WaterLevelRegulationForcingRule : ForcingRuleBase
{
    /// <summary>
    /// Gets or sets the PID terms of the regulation.
    /// </summary>
    public PidParameters Pid { get; set; } = new PidParameters();
}

/// <summary>
/// A condition series that decides whether a boundary applies: it applies at a time when the last valid value of the
/// series at that time is at least the threshold.
/// </summary>
public class BoundaryConditionalTimeSeries : InfluxEntity
{
    /// <summary>
    /// Gets or sets the condition series.
    /// </summary>
    public ScalarTimeSeries TimeSeries { get; set; }

    /// <summary>
    /// Gets or sets the threshold the value of the series must reach.
    /// </summary>
    public double Threshold { get; set; }

    /// <summary>
    /// Gets a value indicating whether the boundary applies at a time; without a series it always applies.
    /// </summary>
    public bool IsApplicable(DateTime time)
    {
        if (TimeSeries == null)
        {
            return true;
        }

        var sample = TimeSeries.GetValidDataSample(time);
        return sample != null && sample.Value >= Threshold;
    }
}

/// <summary>
/// The series of a boundary configuration, with the condition that decides whether they apply.
/// </summary>
/// <typeparam name="T">The type of the series.</typeparam>
public class BoundaryConfigurationConditionalTimeSeries<T>
{
    /// <summary>
    /// Gets or sets the condition, or null when the series always apply.
    /// </summary>
    public BoundaryConditionalTimeSeries ConditionalTimeSeries { get; set; }

    /// <summary>
    /// Gets or sets the series.
    /// </summary>
    public Collection<T> TimeSeriesCollection { get; set; } = new Collection<T>();
}

/// <summary>
/// Kinds of control rules given to a hydraulic engine.
/// </summary>
public enum ControlRuleType
{
    /// <summary>Regulation of the flow through a link.</summary>
    FlowRegulation,

    /// <summary>Regulation of the water level at a node.</summary>
    WaterLevelRegulation,

    /// <summary>Position of a gate.</summary>
    PositionRegulation,

    /// <summary>State of a pump.</summary>
    PumpState,
}

/// <summary>
/// A control rule of a link over a period, given to a hydraulic engine.
/// </summary>
public abstract class ControlRuleBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ControlRuleBase"/> class.
    /// </summary>
    protected ControlRuleBase(ControlRuleType type)
    {
        Type = type;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ControlRuleBase"/> class for a link over a period.
    /// </summary>
    protected ControlRuleBase(ControlRuleType type, string linkId, InfluxPeriodInterval interval, int priority, double value)
        : this(type)
    {
        ArgumentNullException.ThrowIfNull(interval);
        LinkId = linkId;
        StartTime = interval.Start;
        EndTime = interval.End;
        Priority = priority;
        Value = value;
    }

    /// <summary>
    /// Gets the kind of rule.
    /// </summary>
    public ControlRuleType Type { get; }

    /// <summary>
    /// Gets or sets the id of the controlled link in the model.
    /// </summary>
    public string LinkId { get; set; }

    /// <summary>
    /// Gets or sets the start of the period of the rule.
    /// </summary>
    public DateTime StartTime { get; set; }

    /// <summary>
    /// Gets or sets the end of the period of the rule.
    /// </summary>
    public DateTime EndTime { get; set; }

    /// <summary>
    /// Gets or sets the priority of the rule.
    /// </summary>
    public int Priority { get; set; }

    /// <summary>
    /// Gets or sets the value of the rule (set point, position or state).
    /// </summary>
    public double Value { get; set; }

    /// <summary>
    /// Gets or sets the type of the rule entity the rule comes from.
    /// </summary>
    public Type RuleEntityType { get; set; }

    /// <summary>
    /// Gets or sets the name of the rule entity the rule comes from.
    /// </summary>
    public string InfluxEntityRuleName { get; set; }
}

/// <summary>
/// The terms of a PID regulation.
/// </summary>
public class PidParameters
{
    /// <summary>
    /// Gets or sets the proportional term.
    /// </summary>
    public double Proportional { get; set; }

    /// <summary>
    /// Gets or sets the integral term.
    /// </summary>
    public double Integral { get; set; }

    /// <summary>
    /// Gets or sets the derivative term.
    /// </summary>
    public double Derivate { get; set; }
}

/// <summary>
/// Regulates the flow through a link with a PID.
/// </summary>
public class FlowControlRule : ControlRuleBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FlowControlRule"/> class.
    /// </summary>
    public FlowControlRule()
        : base(ControlRuleType.FlowRegulation)
    {
    }

    /// <summary>
    /// Gets or sets the id of the link whose flow is regulated.
    /// </summary>
    public string ModelLinkToRegulate { get; set; }

    /// <summary>
    /// Gets or sets the PID terms.
    /// </summary>
    public PidParameters Pid { get; set; } = new PidParameters();
}

/// <summary>
/// Regulates the water level at a node with a PID.
/// </summary>
public class WaterLevelControlRule : ControlRuleBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WaterLevelControlRule"/> class.
    /// </summary>
    public WaterLevelControlRule()
        : base(ControlRuleType.WaterLevelRegulation)
    {
    }

    /// <summary>
    /// Gets or sets the id of the node whose level is regulated.
    /// </summary>
    public string NodeId { get; set; }

    /// <summary>
    /// Gets or sets the PID terms.
    /// </summary>
    public PidParameters Pid { get; set; } = new PidParameters();
}

/// <summary>
/// Where the value of a position rule comes from.
/// </summary>
public enum PositionForcingRuleType
{
    /// <summary>The value is an opening percentage.</summary>
    Standard,

    /// <summary>The value is a position (level) read from a series.</summary>
    Timeseries,
}

/// <summary>
/// Sets the position of a gate.
/// </summary>
public class GatePositionControlRule : ControlRuleBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GatePositionControlRule"/> class.
    /// </summary>
    public GatePositionControlRule(string linkId, InfluxPeriodInterval interval, int priority, double value, PositionForcingRuleType originType)
        : base(ControlRuleType.PositionRegulation, linkId, interval, priority, value)
    {
        OriginType = originType;
    }

    /// <summary>
    /// Gets or sets where the value comes from.
    /// </summary>
    public PositionForcingRuleType OriginType { get; set; }
}

/// <summary>
/// Sets the state of a pump.
/// </summary>
public class PumpStateControlRule : ControlRuleBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PumpStateControlRule"/> class.
    /// </summary>
    public PumpStateControlRule()
        : base(ControlRuleType.PumpState)
    {
    }
}

/// <summary>
/// An element configured on a hydraulic model or its run configuration.
/// </summary>
public class HydraulicModelElement : InfluxEntity
{
    /// <summary>
    /// Gets the model the element belongs to: the first parent that is a model, or the model of the first parent that
    /// is a run configuration; null when there is none.
    /// </summary>
    public HydraulicModel GetModel()
    {
        for (var parent = Parent; parent != null; parent = parent.Parent)
        {
            if (parent is HydraulicModel model)
            {
                return model;
            }

            if (parent is RunConfiguration runConfiguration)
            {
                return runConfiguration.Model;
            }
        }

        return null;
    }
}

/// <summary>
/// Maps a node of the model to a catchment entity whose drain flow enters it.
/// </summary>
public class FlowBoundaryConfigurationMapping : InfluxEntity
{
    /// <summary>
    /// Gets or sets the id of the node in the model.
    /// </summary>
    public string NodeId { get; set; }

    /// <summary>
    /// Gets or sets the name of the catchment entity.
    /// </summary>
    public string EntityCatchmentName { get; set; }
}

/// <summary>
/// Gives flows to nodes of the model: the drain flows of catchment entities and configured series.
/// </summary>
public class FlowBoundaryConfiguration : HydraulicModelElement
{
    /// <summary>
    /// Gets or sets the entities whose descendant catchments give the drain flows.
    /// </summary>
    public Collection<InfluxEntity> Catchments { get; set; } = new Collection<InfluxEntity>();

    /// <summary>
    /// Gets or sets the mapping of the nodes to the catchments.
    /// </summary>
    public Collection<FlowBoundaryConfigurationMapping> Mapping { get; set; } = new Collection<FlowBoundaryConfigurationMapping>();

    /// <summary>
    /// Gets or sets the configured series and their condition.
    /// </summary>
    public BoundaryConfigurationConditionalTimeSeries<FlowBoundaryConfigurationTimeSeries> FlowBoundaryConditionalTimeSeries { get; set; } = new BoundaryConfigurationConditionalTimeSeries<FlowBoundaryConfigurationTimeSeries>();
}

/// <summary>
/// Gives levels to outfall nodes of the model.
/// </summary>
public class LevelBoundaryConfiguration : HydraulicModelElement
{
    /// <summary>
    /// Gets or sets the configured series and their condition.
    /// </summary>
    public BoundaryConfigurationConditionalTimeSeries<LevelBoundaryConfigurationTimeSeries> LevelBoundaryConditionalTimeSeries { get; set; } = new BoundaryConfigurationConditionalTimeSeries<LevelBoundaryConfigurationTimeSeries>();
}

/// <summary>
/// An area a rain boundary configuration takes rain from.
/// </summary>
public class RainBoundaryConfigurationArea : InfluxEntity
{
    /// <summary>
    /// Gets or sets the area.
    /// </summary>
    public RainArea Area { get; set; }
}

/// <summary>
/// Gives rain to the catchments of the model: the rain of area catchment entities and configured series.
/// </summary>
public class RainBoundaryConfiguration : HydraulicModelElement
{
    /// <summary>
    /// Gets or sets the areas.
    /// </summary>
    public Collection<RainBoundaryConfigurationArea> Areas { get; set; } = new Collection<RainBoundaryConfigurationArea>();

    /// <summary>
    /// Gets or sets the mapping of the model catchments to the area catchment entities.
    /// </summary>
    public Collection<RainBoundaryConfigurationAreaMapping> Mapping { get; set; } = new Collection<RainBoundaryConfigurationAreaMapping>();

    /// <summary>
    /// Gets or sets the configured series.
    /// </summary>
    public Collection<RainBoundaryConfigurationTimeSeries> Timeseries { get; set; } = new Collection<RainBoundaryConfigurationTimeSeries>();
}

/// <summary>
/// A mixed input of a hydraulic model.
/// </summary>
public class HydraulicModelMixedInput : ModelMixedInputDouble
{
}

/// <summary>
/// The input that gives the initial condition of a model element.
/// </summary>
public class InitialConditionInput : ModelMixedInputDouble
{
}

/// <summary>
/// The boundary condition inputs of model elements, added by a run service.
/// </summary>
public class HydraulicModelElementBoundariesInput
{
}

/// <summary>
/// Kinds of results read from a hydraulic model run.
/// </summary>
public enum HydraulicModelResultType
{
    /// <summary>Flow (links, catchment runoff).</summary>
    InflowHydrograph,

    /// <summary>Water level (nodes).</summary>
    GroundwaterWaterDepth,

    /// <summary>Volume (links, nodes).</summary>
    GroundwaterVolume,

    /// <summary>Flow speed (links).</summary>
    FlowSpeed,

    /// <summary>Flow over full flow (links).</summary>
    FlowCapacity,

    /// <summary>Rain (catchments).</summary>
    Rain,

    /// <summary>Pollutant concentration (links, nodes, catchments).</summary>
    PollutantConcentration,
}

/// <summary>
/// A hydraulic model: its structure (nodes, links, catchments) and its result series.
/// </summary>
public class HydraulicModel : FendaVia.Influx.Entities.Model
{
    /// <summary>
    /// Gets or sets the structure of the model.
    /// </summary>
    public HydraulicModelStructure ModelStructure { get; set; }

    /// <summary>
    /// Gets or sets the reference of the projection of the model coordinates.
    /// </summary>
    public EntityReference<ProjectionSystem> ProjectionReference { get; set; } = new EntityReference<ProjectionSystem>();

    /// <summary>
    /// Gets or sets the projection of the model coordinates.
    /// </summary>
    public ProjectionSystem Projection
    {
        get => ProjectionReference.Instance;
        set => ProjectionReference.Instance = value;
    }

    /// <summary>
    /// Gets or sets the hydrology model that gives the catchment flows.
    /// </summary>
    public HydrologyModel HydrologyModel { get; set; }

    /// <summary>
    /// Gets or sets the mapping of the model nodes to the hydrology model catchments.
    /// </summary>
    public Collection<HydraulicModelCatchmentMapping> CatchmentMappings { get; set; } = new Collection<HydraulicModelCatchmentMapping>();

    /// <summary>
    /// Gets or sets the flow results (by element id).
    /// </summary>
    public KeyValueTableTimeSeries FlowTimeSeries
    {
        get => FlowTimeSeriesReference.Instance;
        set => FlowTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// Gets or sets the level results (by element id).
    /// </summary>
    public KeyValueTableTimeSeries LevelTimeSeries
    {
        get => LevelTimeSeriesReference.Instance;
        set => LevelTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// Gets or sets the speed results (by element id).
    /// </summary>
    public KeyValueTableTimeSeries SpeedTimeSeries
    {
        get => SpeedTimeSeriesReference.Instance;
        set => SpeedTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// Gets or sets the volume results (by element id).
    /// </summary>
    public KeyValueTableTimeSeries VolumeTimeSeries
    {
        get => VolumeTimeSeriesReference.Instance;
        set => VolumeTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// Gets or sets the volume results in percent of the full volume (by element id).
    /// </summary>
    public KeyValueTableTimeSeries VolumePercentageTimeSeries { get; set; }

    /// <summary>
    /// Gets or sets the level results in percent of the full depth (by element id).
    /// </summary>
    public KeyValueTableTimeSeries LevelPercentageTimeSeries { get; set; }

    /// <summary>
    /// Gets or sets the durations (in seconds) of the set-up of the inputs of the runs, at their times of forecast.
    /// </summary>
    public ScalarTimeSeries PerformanceSetupInputsTimeSeries { get; set; }

    /// <summary>
    /// Gets or sets the durations (in seconds) of the executions of the engine, at the times of forecast of the runs.
    /// </summary>
    public ScalarTimeSeries PerformanceExecuteModelTimeSeries { get; set; }

    /// <summary>
    /// Gets or sets the durations (in seconds) of the reading of the results, at the times of forecast of the runs.
    /// </summary>
    public ScalarTimeSeries PerformanceReadResultsTimeSeries { get; set; }

    /// <summary>
    /// Gets or sets the durations (in seconds) of the saving of the results, at the times of forecast of the runs.
    /// </summary>
    public ScalarTimeSeries PerformanceSaveResultsTimeSeries { get; set; }

    /// <summary>
    /// Gets a value indicating whether the model needs inputs to run.
    /// </summary>
    public virtual bool RequiresInput => false;

    /// <summary>
    /// Gets or sets the embedded reference of the flow results.
    /// </summary>
    protected EntityReference<KeyValueTableTimeSeries> FlowTimeSeriesReference { get; set; } = new EntityReference<KeyValueTableTimeSeries>(true);

    /// <summary>
    /// Gets or sets the embedded reference of the level results.
    /// </summary>
    protected EntityReference<KeyValueTableTimeSeries> LevelTimeSeriesReference { get; set; } = new EntityReference<KeyValueTableTimeSeries>(true);

    /// <summary>
    /// Gets or sets the embedded reference of the speed results.
    /// </summary>
    protected EntityReference<KeyValueTableTimeSeries> SpeedTimeSeriesReference { get; set; } = new EntityReference<KeyValueTableTimeSeries>(true);

    /// <summary>
    /// Gets or sets the embedded reference of the volume results.
    /// </summary>
    protected EntityReference<KeyValueTableTimeSeries> VolumeTimeSeriesReference { get; set; } = new EntityReference<KeyValueTableTimeSeries>(true);

    /// <summary>
    /// Replaces the structure of the model.
    /// </summary>
    public void ImportModel(HydraulicModelStructure modelStructure)
    {
        ArgumentNullException.ThrowIfNull(modelStructure);
        ModelStructure = modelStructure;
    }

    /// <summary>
    /// Gets the links of the model among entities: its children that are network links.
    /// </summary>
    public virtual NetworkLink[] GetLinks(IEnumerable<IEntityBase> entities)
    {
        return entities?.OfType<NetworkLink>().Where(l => l.Parent != null && l.Parent.Id == Id).ToArray() ?? Array.Empty<NetworkLink>();
    }

    /// <summary>
    /// Gets the nodes of the model among entities: its children that are network nodes.
    /// </summary>
    public virtual NetworkNode[] GetNodes(IEnumerable<IEntityBase> entities)
    {
        return entities?.OfType<NetworkNode>().Where(n => n.Parent != null && n.Parent.Id == Id).ToArray() ?? Array.Empty<NetworkNode>();
    }

    /// <summary>
    /// Synchronizes the model with the files of an asset connector; the base model has nothing to synchronize.
    /// </summary>
    public virtual Task<AssetProviderSynchronizationResult> SynchronizeAsync(AssetConnectorContext context)
    {
        return Task.FromResult<AssetProviderSynchronizationResult>(null);
    }
}

/// <summary>
/// The structure of a hydraulic model: its nodes, links and catchments, by id.
/// </summary>
public class HydraulicModelStructure
{
    private Node[] nodes = Array.Empty<Node>();
    private Link[] links = Array.Empty<Link>();
    private Catchment[] catchments = Array.Empty<Catchment>();

    /// <summary>
    /// Replaces the nodes, links and catchments of the structure.
    /// </summary>
    public void SetModel(IEnumerable<Node> nodes, IEnumerable<Link> links, IEnumerable<Catchment> catchments)
    {
        this.nodes = nodes?.ToArray() ?? Array.Empty<Node>();
        this.links = links?.ToArray() ?? Array.Empty<Link>();
        this.catchments = catchments?.ToArray() ?? Array.Empty<Catchment>();
    }

    /// <summary>
    /// Gets all the nodes.
    /// </summary>
    public IReadOnlyCollection<Node> GetAllNodes() => nodes;

    /// <summary>
    /// Gets all the links.
    /// </summary>
    public IReadOnlyCollection<Link> GetAllLinks() => links;

    /// <summary>
    /// Gets all the catchments.
    /// </summary>
    public IReadOnlyCollection<Catchment> GetAllCatchments() => catchments;

    /// <summary>
    /// Gets a value indicating whether the structure has a node of that id.
    /// </summary>
    public bool ContainsNode(string nodeId) => nodes.Any(n => n.Id == nodeId);

    /// <summary>
    /// Gets the nodes of those ids (ids with no node are skipped).
    /// </summary>
    public IEnumerable<Node> GetNodes(IEnumerable<string> nodeIds)
    {
        var ids = new HashSet<string>(nodeIds ?? Enumerable.Empty<string>());
        return nodes.Where(n => ids.Contains(n.Id)).ToArray();
    }
}

/// <summary>
/// Kinds of nodes of a hydraulic model structure.
/// </summary>
public enum NodeType
{
    /// <summary>A junction.</summary>
    Junction,

    /// <summary>A boundary (outfall) node.</summary>
    Boundary,

    /// <summary>An outfall node (same as <see cref="Boundary"/>).</summary>
    Outfalls = Boundary,

    /// <summary>A storage node.</summary>
    Storage,
}

/// <summary>
/// A node of a hydraulic model structure.
/// </summary>
public class Node : NetworkElement
{
    /// <summary>
    /// Gets or sets the kind of node.
    /// </summary>
    public NodeType Type { get; set; }

    /// <summary>
    /// Gets or sets the ground elevation.
    /// </summary>
    public double GroundElevation { get; set; }

    /// <summary>
    /// Gets or sets the position of the node, if known.
    /// </summary>
    public Location Location { get; set; }
}

/// <summary>
/// Kinds of links of a hydraulic model structure.
/// </summary>
public enum LinkType
{
    /// <summary>A conduit.</summary>
    Conduit,

    /// <summary>A weir.</summary>
    Weir,

    /// <summary>Weirs (same as <see cref="Weir"/>).</summary>
    Weirs = Weir,

    /// <summary>A pump.</summary>
    Pump,

    /// <summary>Pumps (same as <see cref="Pump"/>).</summary>
    Pumps = Pump,

    /// <summary>An orifice.</summary>
    Orifice,
}

/// <summary>
/// A link of a hydraulic model structure, between two nodes.
/// </summary>
public class Link : NetworkElement
{
    /// <summary>
    /// Gets or sets the kind of link.
    /// </summary>
    public LinkType Type { get; set; }

    /// <summary>
    /// Gets or sets the upstream node.
    /// </summary>
    public Node UpstreamNode { get; set; }

    /// <summary>
    /// Gets or sets the downstream node.
    /// </summary>
    public Node DownstreamNode { get; set; }

    /// <summary>
    /// Gets or sets the id of the upstream node.
    /// </summary>
    public string UpstreamNodeId { get; set; }

    /// <summary>
    /// Gets or sets the id of the downstream node.
    /// </summary>
    public string DownstreamNodeId { get; set; }

    /// <summary>
    /// Gets or sets the upstream invert elevation.
    /// </summary>
    public double UpstreamInvert { get; set; }

    /// <summary>
    /// Gets or sets the downstream invert elevation.
    /// </summary>
    public double DownstreamInvert { get; set; }

    /// <summary>
    /// Gets or sets the upstream roof (top) elevation.
    /// </summary>
    public double UpstreamRoof { get; set; }

    /// <summary>
    /// Gets or sets the downstream roof (top) elevation.
    /// </summary>
    public double DownstreamRoof { get; set; }

    /// <summary>
    /// Gets or sets the length.
    /// </summary>
    public double Length { get; set; }
}

/// <summary>
/// A catchment of a hydraulic model structure.
/// </summary>
public class Catchment : NetworkElement
{
    /// <summary>
    /// Gets or sets the outline of the catchment.
    /// </summary>
    public IList<Location> Polygon { get; set; } = new List<Location>();
}

/// <summary>
/// A branch of a hydraulic model: a path of links, with its result series.
/// </summary>
public class ModelBranch : InfluxEntity
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ModelBranch"/> class.
    /// </summary>
    public ModelBranch()
    {
        FlowTimeSeries = new KeyValueTableTimeSeries { Parent = this };
        LevelTimeSeries = new KeyValueTableTimeSeries { Parent = this };
        SpeedTimeSeries = new KeyValueTableTimeSeries { Parent = this };
        VolumeTimeSeries = new KeyValueTableTimeSeries { Parent = this };
    }

    /// <summary>
    /// Gets or sets the id of the branch in the model.
    /// </summary>
    public string ExternalId { get; set; }

    /// <summary>
    /// Gets or sets the ids of the links of the branch, in order.
    /// </summary>
    public Collection<string> LinksConfiguration { get; set; } = new Collection<string>();

    /// <summary>
    /// Gets or sets the flow results along the branch.
    /// </summary>
    public KeyValueTableTimeSeries FlowTimeSeries { get; set; }

    /// <summary>
    /// Gets or sets the level results along the branch.
    /// </summary>
    public KeyValueTableTimeSeries LevelTimeSeries { get; set; }

    /// <summary>
    /// Gets or sets the speed results along the branch.
    /// </summary>
    public KeyValueTableTimeSeries SpeedTimeSeries { get; set; }

    /// <summary>
    /// Gets or sets the volume results along the branch.
    /// </summary>
    public KeyValueTableTimeSeries VolumeTimeSeries { get; set; }
}

/// <summary>
/// A control rule configured on a link of a hydraulic model.
/// </summary>
public class ModelControlRuleBase : InfluxEntity
{
    /// <summary>
    /// Gets or sets the id of the controlled link in the model.
    /// </summary>
    public string LinkToRegulate { get; set; }

    /// <summary>
    /// Gets or sets the id of the node whose level is regulated.
    /// </summary>
    public string NodeId { get; set; }

    /// <summary>
    /// Gets or sets the way the rule forces its link.
    /// </summary>
    public ForcingRuleBase ForcingRule { get; set; }

    /// <summary>
    /// Gets the types of forcing rules the rule supports.
    /// </summary>
    protected virtual Type[] GetSupportedForcingRulesTypes()
    {
        return new[]
        {
            typeof(FlowRegulationForcingRule),
            typeof(WaterLevelRegulationForcingRule),
            typeof(AbsolutePositionForcingRule),
            typeof(OpeningPercentageForcingRule),
        };
    }

    /// <inheritdoc />
    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);
        if (ForcingRule != null && !GetSupportedForcingRulesTypes().Contains(ForcingRule.GetType()))
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, $"The forcing rule {ForcingRule.GetType().Name} is not supported by the rule {Name}."));
        }
    }

    /// <summary>
    /// Adds an error when the rule has no link to regulate.
    /// </summary>
    protected void ValidateLinkToRegulate(IObjectValidationContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        if (string.IsNullOrWhiteSpace(LinkToRegulate))
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, $"The rule {Name} has no link to regulate."));
        }
    }

    /// <summary>
    /// Adds an error when the rule regulates a water level without a node.
    /// </summary>
    protected void ValidateNodeId(IObjectValidationContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        if (ForcingRule is WaterLevelRegulationForcingRule && string.IsNullOrWhiteSpace(NodeId))
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, $"The rule {Name} regulates a water level but has no node."));
        }
    }

    /// <summary>
    /// Adds an error when the link to regulate is not a link of that type in the model of the rule.
    /// </summary>
    protected void ValidateLinkType(IConfigurationVersionObjectValidationContext context, LinkType linkType)
    {
        ArgumentNullException.ThrowIfNull(context);
        var structure = GetModel()?.ModelStructure;
        if (structure == null || string.IsNullOrWhiteSpace(LinkToRegulate))
        {
            return;
        }

        var link = structure.GetAllLinks().FirstOrDefault(l => l.Id == LinkToRegulate);
        if (link == null)
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, $"The link {LinkToRegulate} of the rule {Name} is not in the model."));
        }
        else if (link.Type != linkType)
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, $"The link {LinkToRegulate} of the rule {Name} is a {link.Type}, not a {linkType}."));
        }
    }

    private HydraulicModel GetModel()
    {
        for (var parent = Parent; parent != null; parent = parent.Parent)
        {
            if (parent is RunConfiguration runConfiguration)
            {
                return runConfiguration.Model;
            }

            if (parent is HydraulicModel model)
            {
                return model;
            }
        }

        return null;
    }
}

/// <summary>
/// A group of control rules of a run configuration; the rules are its children.
/// </summary>
public class ModelControlRuleGroupBase : InfluxEntity
{
}

/// <summary>
/// A control rule of a pump.
/// </summary>
public class ModelPumpControlRule : ModelControlRuleBase
{
}

/// <summary>
/// A control rule of a valve.
/// </summary>
public class ModelValveControlRule : ModelControlRuleBase
{
}

/// <summary>
/// The forecast period of a run configuration.
/// </summary>
public class RunForecastConfiguration
{
    /// <summary>
    /// Gets or sets the forecast period.
    /// </summary>
    public TimeSpan Period { get; set; }

    /// <summary>
    /// Gets the forecast period of a run at a time of forecast.
    /// </summary>
    public TimeSpan GetForecast(DateTime timeOfForecast) => Period;
}

/// <summary>
/// How a hydraulic model is run: periods, schedule, boundaries and control rules.
/// </summary>
public class RunConfiguration : InfluxEntity
{
    /// <summary>
    /// Gets or sets the run model.
    /// </summary>
    public HydraulicModel Model { get; set; }

    /// <summary>
    /// Gets or sets the schedule of the runs.
    /// </summary>
    public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

    /// <summary>
    /// Gets or sets the period simulated before the time of forecast.
    /// </summary>
    public TimeSpan Hindcast { get; set; }

    /// <summary>
    /// Gets or sets the forecast period.
    /// </summary>
    public RunForecastConfiguration Forecast { get; set; } = new RunForecastConfiguration();

    /// <summary>
    /// Gets or sets the shortest period simulated before the time of forecast to initialize the model.
    /// </summary>
    public TimeSpan Initialization { get; set; }

    /// <summary>
    /// Gets or sets the offset of the hot start saved by a run.
    /// </summary>
    public TimeSpan HotstartSaveOffset { get; set; }

    /// <summary>
    /// Gets or sets the time after which a run is stopped.
    /// </summary>
    public TimeSpan Timeout { get; set; }

    /// <summary>
    /// Gets or sets how long the executions are kept.
    /// </summary>
    public TimeSpan RunHistoryToKeep { get; set; }

    /// <summary>
    /// Gets or sets the control rule groups.
    /// </summary>
    public Collection<ModelControlRuleGroupBase> ControlRuleGroups { get; set; } = new Collection<ModelControlRuleGroupBase>();

    /// <summary>
    /// Gets or sets the flow boundaries.
    /// </summary>
    public Collection<FlowBoundaryConfiguration> FlowBoundaryConfigurations { get; set; } = new Collection<FlowBoundaryConfiguration>();

    /// <summary>
    /// Gets or sets the level boundaries.
    /// </summary>
    public Collection<LevelBoundaryConfiguration> LevelBoundaryConfigurations { get; set; } = new Collection<LevelBoundaryConfiguration>();

    /// <summary>
    /// Gets or sets the rain boundaries.
    /// </summary>
    public Collection<RainBoundaryConfiguration> RainBoundaryConfigurations { get; set; } = new Collection<RainBoundaryConfiguration>();

    /// <summary>
    /// Creates the task that runs the model with this configuration.
    /// </summary>
    public virtual ITaskWithRunConfiguration CreateAssociatedTask() => null;

    /// <summary>
    /// Creates the task that runs the model with this configuration in an offline simulation.
    /// </summary>
    public virtual IOfflineSimulationTask CreateAssociatedOfflineTask() => null;
}

/// <summary>
/// User parameters of a manual run of a hydraulic model.
/// </summary>
public class HydraulicModelRunUserParameters : FendaVia.Influx.Execution.TasksManagement.TaskUserParameters
{
    /// <summary>
    /// Gets or sets the time of forecast.
    /// </summary>
    public DateTime TimeOfForecast { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the run must not start from a previous run.
    /// </summary>
    public bool ForceColdStart { get; set; }
}

/// <summary>
/// What the initialization of a run gets.
/// </summary>
public class HydraulicModelInitializationContext : HydraulicModelExecutionContext
{
    /// <summary>
    /// Gets or sets the times of the run.
    /// </summary>
    public HydraulicModelRunStartInfo RunStartInfo { get; set; }

    /// <summary>
    /// Gets or sets the previous run the run starts from, or null.
    /// </summary>
    public ModelExecution PreviousRun { get; set; }
}

/// <summary>
/// What the set-up of the inputs of a run gets.
/// </summary>
public class HydraulicModelSetUpContext : HydraulicModelInitializationContext
{
    /// <summary>
    /// Gets or sets the execution of the run.
    /// </summary>
    public ModelExecution ModelExecution { get; set; }

    /// <summary>
    /// Gets or sets the control rules of the run.
    /// </summary>
    public IList<ControlRuleBase> ControlRules { get; set; } = new List<ControlRuleBase>();

    /// <summary>
    /// Gets or sets the token that cancels the run.
    /// </summary>
    public CancellationToken CancellationToken { get; set; }
}

/// <summary>
/// What the execution of the engine gets.
/// </summary>
public class HydraulicModelRunContext : HydraulicModelExecutionContext
{
    /// <summary>
    /// Gets or sets the folder of the run.
    /// </summary>
    public string RunDirectory { get; set; }

    /// <summary>
    /// Gets or sets the progress of the execution.
    /// </summary>
    public TaskProgress Progress { get; set; }
}

/// <summary>
/// An element queried from the results of a run: a result type and the elements to read it for.
/// </summary>
public class HydraulicReadResultElement
{
    /// <summary>
    /// Gets or sets the result type.
    /// </summary>
    public HydraulicModelResultType Type { get; set; }

    /// <summary>
    /// Gets or sets the pollutant of a concentration result.
    /// </summary>
    public string PollutantName { get; set; }

    /// <summary>
    /// Gets or sets the nodes.
    /// </summary>
    public IList<NetworkElement> Nodes { get; set; } = new List<NetworkElement>();

    /// <summary>
    /// Gets or sets the links.
    /// </summary>
    public IList<NetworkElement> Links { get; set; } = new List<NetworkElement>();

    /// <summary>
    /// Gets or sets the catchments.
    /// </summary>
    public IList<NetworkElement> Catchments { get; set; } = new List<NetworkElement>();
}

/// <summary>
/// The results to read from a run.
/// </summary>
public class HydraulicReadResultQuery
{
    /// <summary>
    /// Gets or sets the run model.
    /// </summary>
    public HydraulicModel Model { get; set; }

    /// <summary>
    /// Gets or sets the folder of the run.
    /// </summary>
    public string RunDirectory { get; set; }

    /// <summary>
    /// Gets or sets the start of the period to read.
    /// </summary>
    public DateTime StartTime { get; set; }

    /// <summary>
    /// Gets or sets the end of the period to read.
    /// </summary>
    public DateTime EndTime { get; set; }

    /// <summary>
    /// Gets or sets the queried elements.
    /// </summary>
    public IList<HydraulicReadResultElement> Elements { get; set; } = new List<HydraulicReadResultElement>();
}

/// <summary>
/// Converts the results of a run into series values.
/// </summary>
public interface IHydraulicResultConversionService
{
}

/// <summary>
/// Runs a hydraulic model engine: creates the run, sets up its inputs, executes the engine and reads the results.
/// </summary>
public interface IHydraulicModelRunService
{
    /// <summary>
    /// Creates the times of a run.
    /// </summary>
    HydraulicModelRunStartInfo CreateRunStartInfo(IInfluxTaskExecutionContext context, RunConfiguration runConfiguration);

    /// <summary>
    /// Gets the last successful execution a run can start from, or null.
    /// </summary>
    ModelExecution GetLastRunSuccessfulExecution(IModelExecutionRepository modelExecutionRepository, HydraulicModelRunStartInfo startInfo, RunConfiguration runConfiguration, DateTime startTime, DateTime endTime);

    /// <summary>
    /// Gets the default parameters of a manual run.
    /// </summary>
    HydraulicModelRunUserParameters GetUserRunDefaultOptions(RunConfiguration runConfiguration);

    /// <summary>
    /// Creates the execution of a run.
    /// </summary>
    ModelExecution Initialize(HydraulicModelInitializationContext context);

    /// <summary>
    /// Writes the inputs of a run in its folder.
    /// </summary>
    void SetUpInputs(HydraulicModelSetUpContext context);

    /// <summary>
    /// Executes the engine and returns its log.
    /// </summary>
    string Execute(HydraulicModelRunContext context, ModelExecution modelExecution);

    /// <summary>
    /// Reads the results of a run.
    /// </summary>
    IEnumerable<HydraulicModelElementResults> ReadResults(RunConfiguration runConfiguration, HydraulicReadResultQuery query);

    /// <summary>
    /// Gets the elements queried besides the model series.
    /// </summary>
    IEnumerable<HydraulicReadResultElement> GetExtraQueriedElement(HydraulicModel model);
}

/// <summary>
/// Base of the run services of hydraulic model engines; each step does nothing until overridden.
/// </summary>
public class HydraulicModelRunService : IHydraulicModelRunService
{
    /// <inheritdoc />
    public virtual HydraulicModelRunStartInfo CreateRunStartInfo(IInfluxTaskExecutionContext context, RunConfiguration runConfiguration)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(runConfiguration);
        return new HydraulicModelRunStartInfo
        {
            TimeOfForecast = context.CurrentTime,
            Hindcast = runConfiguration.Hindcast,
            Forecast = runConfiguration.Forecast?.GetForecast(context.CurrentTime) ?? TimeSpan.Zero,
        };
    }

    /// <inheritdoc />
    public virtual ModelExecution GetLastRunSuccessfulExecution(IModelExecutionRepository modelExecutionRepository, HydraulicModelRunStartInfo startInfo, RunConfiguration runConfiguration, DateTime startTime, DateTime endTime) => null;

    /// <inheritdoc />
    public virtual HydraulicModelRunUserParameters GetUserRunDefaultOptions(RunConfiguration runConfiguration) => new HydraulicModelRunUserParameters();

    /// <inheritdoc />
    public virtual ModelExecution Initialize(HydraulicModelInitializationContext context) => null;

    /// <inheritdoc />
    public virtual void SetUpInputs(HydraulicModelSetUpContext context)
    {
    }

    /// <inheritdoc />
    public virtual string Execute(HydraulicModelRunContext context, ModelExecution modelExecution) => null;

    /// <inheritdoc />
    public virtual IEnumerable<HydraulicModelElementResults> ReadResults(RunConfiguration runConfiguration, HydraulicReadResultQuery query) => Enumerable.Empty<HydraulicModelElementResults>();

    /// <inheritdoc />
    public virtual IEnumerable<HydraulicReadResultElement> GetExtraQueriedElement(HydraulicModel model) => Enumerable.Empty<HydraulicReadResultElement>();

    /// <summary>
    /// Gets the boundary inputs added to the level boundaries of a run.
    /// </summary>
    public virtual IEnumerable<HydraulicModelElementBoundariesInput> GetAdditonalLevelBoundariesConditionsInput(IInfluxTaskExecutionContext context, RunConfiguration runConfiguration, DateTime start, DateTime end, DateTime timeOfForecast, TimeSpan timeStep) => Enumerable.Empty<HydraulicModelElementBoundariesInput>();

    /// <summary>
    /// Gets the series values made from the results besides the model series.
    /// </summary>
    public virtual IEnumerable<TimeSeriesTimeValues<TableField>> GetExtraTimeSeriesTimeValues(IHydraulicResultConversionService resultConversionService, HydraulicModel model, ILookup<HydraulicModelResultType, HydraulicModelElementResults> values) => Enumerable.Empty<TimeSeriesTimeValues<TableField>>();
}

/// <summary>
/// The module of the hydraulic models.
/// </summary>
public class HydraulicModule : InfluxModule
{
}
