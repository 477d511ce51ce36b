using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.Services;
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Hierarchy;

namespace FendaVia.Influx.Swmm.Entities {
  /// <summary>
  /// Describe a pluvial hydraulic model to be executed by an external engine (SWMM).
  /// </summary>
  [DataContract(Namespace = "http://schemas.fendavia.com/influx/swmm/1.0.0")]
  [LocalizableDisplayName(typeof(SwmmResources), "SwmmHydraulicModel")]
  public class SwmmHydraulicModel : HydraulicModel, ISwmmModel {

    /// <summary>
    /// Representation of SWMM model tag for build-up definition
    /// </summary>
    internal const string BuildUpTagName = "BUILD_UP";

    /// <summary>
    /// Constructor
    /// </summary>
    public SwmmHydraulicModel() {
      // Defaults: 60 ms routing step, runs every 5 minutes with a 5 minute report step, 6 h
      // initialization, 10 minute hindcast offset, 3 h forecast, 5 minute timeout and 2 days of
      // history.
      this.InjectionNodes = new Collection<SwmmInjectionNode>();
      this.InjectionNodesLevels = new Collection<SwmmInjectionNode>();
      this.SwmmDryWeatherFlows = new Collection<SwmmDryWeatherFlow>();
      this.ProjectionReference = new EntityReference<ProjectionSystem>();
      this.AeratorsInput = new Collection<SwmmAeratorNode>();
      this.RoutingStep = 60;
      this.InfluxScheduler = new InfluxSchedulerConfiguration() {
        Period = new PeriodSpan(5, PeriodSpanUnit.Minute)
      };
      this.ReportStep = TimeSpan.FromMinutes(5);
      this.Initialization = TimeSpan.FromHours(6);
      this.HindCastOffset = TimeSpan.FromMinutes(10);
      this.Forecast = TimeSpan.FromHours(3);
      this.Timeout = TimeSpan.FromMinutes(5);
      this.RunHistoryToKeep = TimeSpan.FromDays(2);
      this.ForecastFilter = new ForecastFilter();
    }

    #region IInfluxEntity Members

    /// <summary>
    /// Flag to know if model requires input from SCADA
    /// </summary>
    public bool RequiresInput {
      // Always true; this model type always takes live input.
      get {
        return true;
      }
    }

    /// <summary>
    /// Scheduler configuration
    /// </summary>
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), "Scheduler")]
    [DataMember]
    [System.ComponentModel.DataAnnotations.Required]
    public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

    /// <summary>
    /// Time step of the simulation output
    /// </summary>
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), "ReportStep")]
    [DataMember]
    [PositiveValue(false)]
    public TimeSpan ReportStep { get; set; }

    /// <summary>
    /// Enables the use of terrain elevation as well as offset in order to compute elevations and depths
    /// </summary>
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), "UseDepthOffset")]
    [DataMember]
    public bool UseElevationOffset { get; set; }

    /// <summary>
    /// Flag indicating that postprocessing has been done for a run in order
    /// to update time-series in this InFlux model
    /// </summary>
    [ConfigurationPersistable]
    public bool FilterApplied { get; set; }

    /// <summary>
    /// Time shift between live data from SCADA and output results from
    /// model itself
    /// </summary>
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), "HindCastOffset")]
    [DataMember]
    [PositiveValue(true)]
    public TimeSpan HindCastOffset { get; set; }

    /// <summary>
    /// Time after which simulation engine shall be stopped
    /// </summary>
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), "TimeOut")]
    [DataMember]
    [PositiveValue(false)]
    public TimeSpan Timeout { get; set; }

    /// <summary>
    /// Time span corresponding to the forecast that will be taken into account before saving the results
    /// </summary>
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), "Forecast")]
    [DataMember]
    [System.ComponentModel.DataAnnotations.Required]
    [PositiveValue(true)]
    public TimeSpan Forecast { get; set; }

    /// <summary>
    /// Minimum time necessary for the hydraulic model to be properly initialized
    /// </summary>
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), "Initialization")]
    [DataMember]
    [PositiveValue(false)]
    public TimeSpan Initialization { get; set; }

    /// <summary>
    /// Time span of calculations results to keep in the generated hydraulic input
    /// </summary>
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), "RunHistoryToKeep")]
    [DataMember]
    [PositiveValue(false)]
    public TimeSpan RunHistoryToKeep { get; set; }

    /// <summary>
    /// Swmm configuration
    /// </summary>
    [ConfigurationPersistable]
    public Byte[] FileContent { get; set; }

    /// <summary>
    /// Hydraulic model original injection nodes
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), "InjectionNodes")]
    public Collection<SwmmInjectionNode> InjectionNodes { get; set; }

    /// <summary>
    /// Hydraulic model level input on nodes
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), "InjectionNodesLevels")]
    public Collection<SwmmInjectionNode> InjectionNodesLevels { get; set; }

    /// <summary>
    /// Dry weather nodes flows
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), "SwmmDryWeatherFlows")]
    public Collection<SwmmDryWeatherFlow> SwmmDryWeatherFlows { get; set; }

    /// <summary>
    /// Hydraulic model routing time step in milliseconds
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), "RoutingStep")]
    [PositiveValue(false)]
    public double RoutingStep { get; set; }

    /// <summary>
    /// Projection system
    /// </summary>
    public ProjectionSystem Projection {
      get {
        return this.ProjectionReference.Instance;
      }
      set {
        this.ProjectionReference.Instance = value;
      }
    }

    /// <summary>
    /// Gets or sets the projection reference for this model.
    /// </summary>
    [DataMember(Name = "Projection")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), "Projection")]
    public EntityReference<ProjectionSystem> ProjectionReference { get; set; }

    /// <summary>
    /// Gets or sets the water temperature input for this model.
    /// </summary>
    /// <value>
    /// The water temperature input.
    /// </value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), "WaterTemperature")]
    public SwmmMixedInput WaterTemperatureTimeSeries { get; set; }

    /// <summary>
    /// Hydraulic model aerators input list
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), "AeratorsInput")]
    public Collection<SwmmAeratorNode> AeratorsInput { get; set; }

    /// <summary>
    /// Gets or sets the forecast filter.
    /// </summary>
    /// <value>
    /// The forecast filter.
    /// </value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), "ForecastFilter")]
    public ForecastFilter ForecastFilter { get; set; }

    /// <summary>
    /// Tell if binary output should be used instead of ASCII. The binary output is faster at reading but more sensitive
    /// to underlying SWMM API evolutions. Default is to not use binary output.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), "UseBinaryOutput")]
    public bool UseBinaryOutput { get; set; }

    /// <summary>
    /// Ask for spatial hydraulic outputs (depth and flow) when human swmm is producing some output
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), "SwmmSpatialHydraulicOuput")]
    public SwmmSpatialHydraulicOuput[] SpatialOutputs { get; set; }

    /// <summary>
    /// Gets array of links contained in this model.
    /// </summary>
    /// <param name="entities">List of model entities.</param>
    /// <returns></returns>
    public override NetworkLink[] GetLinks(IEnumerable<IEntityBase> entities) {
      // Only links whose parent is this model are returned; links with no parent are left out.
      return entities.OfType<LinkSwmm>()
        .Where(o => o.Parent != null && o.Parent.Id == this.Id).ToArray();
    }

    /// <summary>
    /// Gets array of nodes contained in this model.
    /// </summary>
    /// <param name="entities">List of model entities.</param>
    /// <returns></returns>
    public override NetworkNode[] GetNodes(IEnumerable<IEntityBase> entities) {
      return entities.OfType<NodeSwmm>()
        .Where(o => o.Parent != null && o.Parent.Id == this.Id).ToArray();
    }

    /// <summary>
    /// Gets the user run default options
    /// </summary>
    /// <returns></returns>
    public TaskUserParameters GetUserRunDefaultOptions() {
      // Builds a task only to read its defaults; nothing is executed.
      var task = new SwmmTask<SwmmHydraulicModel>(this, this.ServiceProvider.GetService<IModelExecutionRepository>());
      return task.GetUserRunDefaultOptions();
    }

    /// <summary>
    /// Execute model
    /// </summary>
    /// <param name="context">The context.</param>
    public void Execute(IInfluxTaskExecutionContext context) {
      SwmmTask<SwmmHydraulicModel> task = new SwmmTask<SwmmHydraulicModel>(this, context.ModelExecutionRepository);
      task.Execute(context);
    }

    /// <summary>
    /// Executes the specified context.
    /// </summary>
    /// <param name="context">The context.</param>
    public void ExecuteOffline(IOfflineSimulationExecutionContext context) {
      SwmmTask<SwmmHydraulicModel> task = new SwmmTask<SwmmHydraulicModel>(this, context.ModelExecutionRepository);
      task.ExecuteOffline(context);
    }

    /// <summary>
    ///  Convert from model entities to sewer items
    /// to be saved in the state update PDC
    /// </summary>
    /// <param name="links">Model links</param>
    /// <param name="time">Time</param>
    /// <param name="dataSampleConverter">Data sample converter</param>
    /// <returns></returns>
    public SewerSection[] ConvertToSewerItems(NetworkLink[] links, DateTime time, IFormattedDataSampleConverter dataSampleConverter) {
      var sections = new List<SewerSection>();
      NodeSwmm lastDownstreamNode = null;
      double totalLength = 0;
      // Links of any other type are skipped and add no section; input order decides the profile
      // order.
      foreach (LinkSwmm link in links.OfType<LinkSwmm>()) {
        // Links must form one chain where each link starts at the node the previous link ended on;
        // a link without an upstream node, or the first link, is not checked here.
        if (link.UpstreamNode != null && lastDownstreamNode != null && link.UpstreamNode != lastDownstreamNode) {
          throw new NotSupportedException("invalid sewer configuration for " + link.Name);
        }
        // Throws before any node is cast or read, so later steps can rely on a section with at
        // least one geometric parameter for conduits and orifices, and on both end nodes being
        // NodeSwmm with depth results saved.
        SwmmHydraulicModel.CheckLinkForSewerProfile(link);
        NodeSwmm upstreamNode = link.UpstreamNode as NodeSwmm;
        NodeSwmm downstreamNode = link.DownstreamNode as NodeSwmm;
        // Remembered for the chain check on the next link.
        lastDownstreamNode = downstreamNode;
        if (link is Conduit) {
          SewerConduit sewerConduit = this.BuildSewerConduit(time, dataSampleConverter, link, upstreamNode, downstreamNode);

          // Only conduits add to the running length, so a gate is placed at the distance reached
          // by the conduits before it and has no length of its own.
          totalLength += sewerConduit.Length;

          sections.Add(sewerConduit);
        } else if (link is SwmmWeir) {
          // A weir or orifice gets the distance reached so far as its position along the profile.
          SewerGate sewerGate = this.BuildSewerGateFromWeir(time, totalLength, link);
          sections.Add(sewerGate);
        } else if (link is Orifice) {
          SewerGate sewerGate = this.BuildSewerGateFromOrifice(time, totalLength, link);
          sections.Add(sewerGate);
        }
      }
      return sections.ToArray();
    }

    /// <summary>
    /// Builds sewer gate.
    /// </summary>
    /// <param name="time">The time.</param>
    /// <param name="totalLength">Total length.</param>
    /// <param name="link">The link.</param>
    /// <returns></returns>
    private SewerGate BuildSewerGateFromOrifice(DateTime time, double totalLength, LinkSwmm link) {
      var orificeLink = link as Orifice;

      SewerGate sewerGate = new SewerGate() {
        Name = orificeLink.Name,
        Length = totalLength,
        InvertedInvert = false // Takes care that the node to be displayed on its downstream
      };

      // The first geometric parameter is taken as the opening height.
      sewerGate.Height = orificeLink.Section.GeometricParameters[0];

      var nodeSwmm = (NodeSwmm)orificeLink.UpstreamNode;
      // The gate sits on the upstream node invert; the crest height is added only when elevation
      // offsets are off, so the same invert is not offset twice.
      sewerGate.Invert = nodeSwmm.InvertElevation;

      if (!this.UseElevationOffset) {
        if (orificeLink.CrestHeight != null) {
          sewerGate.Invert += orificeLink.CrestHeight.Value;
        }
      }

      var depthFormattedDataSample = orificeLink.SimulationCapacityTimeSeries.GetDataSample(time);
      if (depthFormattedDataSample != null) {
        // The capacity sample is scaled by the opening height: a value of 0.4 with a 2 m opening
        // at invert 10 gives a position of 10.8. With no sample, Position is left unset.
        double orificeWeight = depthFormattedDataSample.Value * sewerGate.Height;

        sewerGate.Position = orificeWeight + sewerGate.Invert;
      }

      return sewerGate;
    }

    /// <summary>
    /// Builds sewer gate from link
    /// </summary>
    /// <param name="time">The time.</param>
    /// <param name="totalLength">The total length.</param>
    /// <param name="link">The link.</param>
    /// <returns></returns>
    private SewerGate BuildSewerGateFromWeir(DateTime time, double totalLength, LinkSwmm link) {
      var weirLink = link as SwmmWeir;

      SewerGate sewerGate = new SewerGate() {
        Name = weirLink.Name,
        Length = totalLength,
        InvertedInvert = true // Takes care that the node to be displayed on its upstream
      };

      // The first geometric parameter is taken as the weir height.
      sewerGate.Height = weirLink.Section.GeometricParameters[0];

      var nodeSwmm = (NodeSwmm)weirLink.UpstreamNode;
      // Same placement rule as for orifices: upstream invert plus crest height, but only when
      // elevation offsets are off.
      sewerGate.Invert = nodeSwmm.InvertElevation;

      if (!this.UseElevationOffset) {
        if (weirLink.CrestHeight != null) {
          sewerGate.Invert += weirLink.CrestHeight.Value;
        }
      }

      var depthFormattedDataSample = weirLink.SimulationCapacityTimeSeries.GetDataSample(time);
      if (depthFormattedDataSample != null) {
        // Capacity scaled by weir height and raised by the invert, e.g. 0.5 × 1.2 m + 20 m = 20.6
        // m.
        double weirWeight = depthFormattedDataSample.Value * sewerGate.Height;
        sewerGate.Position = weirWeight + sewerGate.Invert;
      }

      return sewerGate;
    }

    /// <summary>
    /// Builds sewer conduit from links
    /// </summary>
    /// <param name="time">The time.</param>
    /// <param name="dataSampleConverter">The data sample converter.</param>
    /// <param name="link">The link.</param>
    /// <param name="upstreamNode">The upstream node.</param>
    /// <param name="downstreamNode">The downstream node.</param>
    /// <returns></returns>
    private SewerConduit BuildSewerConduit(DateTime time, IFormattedDataSampleConverter dataSampleConverter, LinkSwmm link, NodeSwmm upstreamNode, NodeSwmm downstreamNode) {
      var conduit = link as Conduit;

      SewerConduit sewerConduit = new SewerConduit() {
        Name = conduit.Name,
        Length = conduit.Length
      };

      // Irregular sections are rejected because the roof is derived from the first geometric
      // parameter.
      if (conduit.Section.SectionType == SectionShape.IRREGULAR) {
        throw new NotSupportedException(StringHelper.FormatInvariantCulture(SwmmResources.SectionNotSupportedForSewer, link.Name));
      }

      // The first geometric parameter is used as the conduit height; roofs are invert plus this
      // height at each end.
      var conduitHeight = conduit.Section.GeometricParameters[0];

      sewerConduit.DownstreamRoof = downstreamNode.InvertElevation + conduitHeight;
      sewerConduit.UpstreamRoof = upstreamNode.InvertElevation + conduitHeight;

      // Ground level is the node invert plus its maximum depth.
      sewerConduit.DownstreamGround = downstreamNode.InvertElevation + downstreamNode.MaxDepth;
      sewerConduit.UpstreamGround = upstreamNode.InvertElevation + upstreamNode.MaxDepth;

      sewerConduit.DownstreamInvert = downstreamNode.InvertElevation;
      sewerConduit.UpstreamInvert = upstreamNode.InvertElevation;

      // Both samples start as missing at the requested time, so a node without a time series
      // yields empty levels rather than a null sample.
      DataSample<Double> dataSampleDownstreamDepth = InfluxDataSampleHelper.CreateMissing<Double>(time);
      DataSample<Double> dataSampleUpstreamDepth = InfluxDataSampleHelper.CreateMissing<Double>(time);
      // Without elevation offsets, inverts are shifted by the conduit inlet and outlet offsets and
      // depth series are read; with offsets, head series are read instead.
      if (this.UseElevationOffset == false) {
        if (conduit.InletOffset != null) {
          sewerConduit.UpstreamInvert += conduit.InletOffset.Value;
        }

        if (conduit.OutletOffset != null) {
          sewerConduit.DownstreamInvert += conduit.OutletOffset.Value;
        }

        // Only the downstream node's series is null-checked before both series are read.
        if (downstreamNode.SimulationDepthTimeSeries != null) {
          dataSampleDownstreamDepth = downstreamNode.SimulationDepthTimeSeries.GetDataSample(time);
          dataSampleUpstreamDepth = upstreamNode.SimulationDepthTimeSeries.GetDataSample(time);
        }
      } else {
        if (downstreamNode.SimulationHeadTimeSeries != null && upstreamNode.SimulationHeadTimeSeries != null) {
          dataSampleDownstreamDepth = downstreamNode.SimulationHeadTimeSeries.GetDataSample(time);
          dataSampleUpstreamDepth = upstreamNode.SimulationHeadTimeSeries.GetDataSample(time);
        }
      }

      // Levels are filled only when both ends have a valid, non-missing sample; otherwise both are
      // left empty.
      if (dataSampleDownstreamDepth.IsValidAndNotMissing()
        && dataSampleUpstreamDepth.IsValidAndNotMissing()) {
        // Each sample is formatted against its own node's depth series.
        var downstreamLevelPercent = dataSampleConverter.GetFormattedDataSample(
          downstreamNode.SimulationDepthTimeSeries, dataSampleDownstreamDepth);
        var upstreamLevelPercent = dataSampleConverter.GetFormattedDataSample(
          upstreamNode.SimulationDepthTimeSeries, dataSampleUpstreamDepth);

        sewerConduit.DownstreamLevel = new ClientInstantValue(downstreamLevelPercent);
        sewerConduit.UpstreamLevel = new ClientInstantValue(upstreamLevelPercent);
      } else {
        // Empty levels keep the sample time when a sample exists, else the requested time.
        sewerConduit.DownstreamLevel = ClientInstantValue.CreateEmptyWithTime(dataSampleDownstreamDepth?.Time ?? time);
        sewerConduit.UpstreamLevel = ClientInstantValue.CreateEmptyWithTime(dataSampleUpstreamDepth?.Time ?? time);
      }

      return sewerConduit;
    }

    /// <summary>
    /// Validates the sewer configuration
    /// </summary>
    /// <param name="entities">Model entities</param>
    /// <param name="errors">Validation errors</param>
    public void ValidateSewerConfiguration(IEntityBase[] entities, ICollection<ObjectValidationError> errors) {
      IEnumerable<NodeSwmm> nodes = entities.OfType<NodeSwmm>();
      foreach (LinkSwmm link in entities.OfType<LinkSwmm>()) {
        // Missing sections or heights give warnings here, while CheckLinkForSewerProfile throws
        // for the same cases when a profile is built.
        if (link is Conduit) {
          var conduit = link as Conduit;
          if (conduit != null) {
            if (conduit.Section == null) {
              errors.Add(new ObjectValidationError(ObjectValidationErrorType.Warning, StringHelper.FormatInvariantCulture(SwmmResources.MissingConduit, link.Name)));
            } else if (conduit.Section.GeometricParameters.Count == 0) {
              errors.Add(new ObjectValidationError(ObjectValidationErrorType.Warning, StringHelper.FormatInvariantCulture(SwmmResources.MissingConduitHeight, link.Name)));
            }
          }
        }
      }
      foreach (var node in nodes) {
        // Every node, not just profile nodes, is warned about when depth results are not saved or
        // have no time series.
        if (!node.SaveDepthResults || node.SimulationDepthTimeSeries == null) {
          errors.Add(new ObjectValidationError(ObjectValidationErrorType.Warning, StringHelper.FormatInvariantCulture(SwmmResources.DepthResultsNotSaved, node.Name)));
        }
      }
    }

    /// <summary>
    /// Update a model by importing asset connector file
    /// </summary>
    /// <param name="context">An <see cref="AssetConnectorContext" /> instance.</param>
    /// <returns></returns>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public override async Task<AssetProviderSynchronizationResult> SynchronizeAsync(AssetConnectorContext context) {
      // The import service records added, updated and deleted entities in this context, and those
      // three lists make up the result.
      var importContext = new ImportContext(ServiceProvider.GetService<IConfigurationApplication>());

      var swmmImportService = ServiceProvider.GetService<ISwmmImportService>();
      swmmImportService.Update(importContext, this.Id, context.AssetConnectorFileContent);

      var added = importContext.GetAddedEntities();
      var updated = importContext.GetUpdatedEntities();
      var deleted = importContext.GetDeletedEntities();

      return AssetProviderSynchronizationResultBuilder
            .Create()
            .WithAddedEntities(added)
            .WithUpdatedEntities(updated)
            .WithDeletedEntities(deleted)
            .Build();
    }

    #endregion

    /// <summary>
    /// Called when entity is saved.
    /// Method is only called on client side.
    /// Occurs after database is updated.
    /// </summary>
    /// <param name="context"></param>
    protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context) {
      base.OnSaveInfluxEntity(context);
      // The model version is set on each save from the current UTC time, formatted with the
      // current culture.
      this.ModelVersion = DateTime.UtcNow.ToString(CultureInfo.CurrentCulture);
      // A zero timeout is reset to the default of five minutes on save.
      if (this.Timeout == TimeSpan.Zero) {
        this.Timeout = TimeSpan.FromMinutes(5);
      }
    }

    /// <summary>
    /// Override the default validation behavior to allow more validation points
    /// </summary>
    /// <param name="context"></param>
    protected override void OnValidate(IConfigurationVersionObjectValidationContext context) {
      base.OnValidate(context);
      try {
        // Level inputs are only accepted on outfalls; any other node type is reported as an error.
        foreach (var injectionNode in this.InjectionNodesLevels) {
          if (!(injectionNode.Node is Outfall)) {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, string.Format(SwmmResources.InvalidInjectionLevel, injectionNode.Node.UniqueIdentifier)));
          }
        }

        // Retrieving injection nodes and dwf
        var pollutantInjectionEntries = this.InjectionNodes.OfType<IPollutantInjection>();
        pollutantInjectionEntries = pollutantInjectionEntries.Concat(this.SwmmDryWeatherFlows.OfType<IPollutantInjection>());
        // Pollutant injections need a flow on the same node, from a catchment mapping, an
        // injection node or a dry weather flow; if none is found, only a warning is raised.
        if (pollutantInjectionEntries.Any()) {
          // Retrieving input definition
          List<string> inputFlowNames = this.CatchmentMappings.Select(e => e.NodeId).ToList();
          inputFlowNames.AddRange(from e in this.InjectionNodes
                                  where e.Node != null && !(e is IPollutantInjection)
                                  select e.Node.Name);
          inputFlowNames.AddRange(from e in this.SwmmDryWeatherFlows
                                  where e.Node != null && !(e is IPollutantInjection)
                                  select e.Node.Name);
          foreach (var pollutantInjection in pollutantInjectionEntries) {
            if (pollutantInjection.Node != null && pollutantInjection.Pollutant != null
              && inputFlowNames.FirstOrDefault(e => e == pollutantInjection.Node.Name) == null) {
              context.AddError(new ObjectValidationError(
                ObjectValidationErrorType.Warning,
                StringHelper.FormatInvariantCulture(SwmmResources.FlowMustBeDefinedWithPollutant, pollutantInjection.Pollutant.Name, pollutantInjection.Node.Name)));
            }
          }
        }
      } catch (Exception e) {
        context.AddValidationExceptionError(this, e);
      }
    }

    /// <summary>
    /// Validates entity.
    /// </summary>
    /// <param name="context"></param>
    protected override void OnValidate(IObjectValidationContext context) {
      base.OnValidate(context);

      // A run history shorter than the initialization time is an error; the defaults of two days
      // and six hours satisfy it.
      if (this.RunHistoryToKeep < this.Initialization) {
        context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, SwmmResources.RunHistoryLesserThanInitialization));
      }

      // RoutingStep is in milliseconds, so it is compared with the report step's total
      // milliseconds; with the defaults 60 ms against 300000 ms the check passes.
      if (this.RoutingStep > this.ReportStep.TotalMilliseconds) {
        context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, SwmmResources.EntityCheckRoutingTimeStepLesserThanReport));
      }

      // The zero guard keeps the division below from dividing by zero; a negative routing step
      // skips this check.
      if (this.RoutingStep > 0) {
        // The report step must be a whole multiple of the routing step: 300000 / 60 = 5000 passes,
        // while 300000 / 7000 ≈ 42.86 only raises a warning.
        var result = this.ReportStep.TotalMilliseconds / this.RoutingStep;
        if (Math.Ceiling(result) != Math.Floor(result)) {
          context.AddError(new ObjectValidationError(ObjectValidationErrorType.Warning, SwmmResources.RoutingReportMultiple));
        }
      }

      context.CheckEntityReferenceIsNotNull(this, this.ProjectionReference);
    }

    /// <summary>
    /// Throws on the first failed check: conduit and orifice sections with a height, then both end
    /// nodes, then depth results on each node.
    /// </summary>
    private static void CheckLinkForSewerProfile(LinkSwmm link) {
      if (link is Conduit) {
        var conduit = link as Conduit;

        if (conduit.Section == null) {
          throw new NotSupportedException(StringHelper.FormatInvariantCulture(SwmmResources.MissingConduit, link.Name));
        }
        if (conduit.Section.GeometricParameters.Count == 0) {
          throw new NotSupportedException(StringHelper.FormatInvariantCulture(SwmmResources.MissingConduitHeight, link.Name));
        }
      } else if (link is Orifice) {
        var orifice = link as Orifice;
        if (orifice.Section == null) {
          throw new NotSupportedException(StringHelper.FormatInvariantCulture(SwmmResources.MissingConduit, link.Name));
        }
        if (orifice.Section.GeometricParameters.Count == 0) {
          throw new NotSupportedException(StringHelper.FormatInvariantCulture(SwmmResources.MissingConduitHeight, link.Name));
        }
      }

      // A link whose end is not a NodeSwmm is treated the same as a missing node.
      NodeSwmm upstreamNode = link.UpstreamNode as NodeSwmm;
      NodeSwmm downstreamNode = link.DownstreamNode as NodeSwmm;

      if (upstreamNode == null) {
        throw new NotSupportedException(StringHelper.FormatInvariantCulture(SwmmResources.NoUpstreamNode, link.Name));
      }

      if (downstreamNode == null) {
        throw new NotSupportedException(StringHelper.FormatInvariantCulture(SwmmResources.NoDownstreamNode, link.Name));
      }

      SwmmHydraulicModel.CheckNodeForSewerProfile(upstreamNode);
      SwmmHydraulicModel.CheckNodeForSewerProfile(downstreamNode);
    }

    /// <summary>
    /// A node used in a profile must save depth results and have a depth series; depth values are
    /// read from that series.
    /// </summary>
    private static void CheckNodeForSewerProfile(NodeSwmm node) {
      if (!node.SaveDepthResults) {
        throw new NotSupportedException(StringHelper.FormatInvariantCulture(SwmmResources.DepthResultsNotSaved, node.Name));
      }
      if (node.SimulationDepthTimeSeries == null) {
        throw new NotSupportedException(StringHelper.FormatInvariantCulture(SwmmResources.DepthTimeSeriesMissing, node.Name));
      }
    }
  }
}
