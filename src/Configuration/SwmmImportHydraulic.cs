/*
 * Updates an existing SWMM hydraulic model entity from an uploaded zip archive that holds a SWMM
 * .inp file and, optionally, node.csv and link.csv name lists. Update extracts the archive into
 * the working directory and parses the .inp into a SwmmProject held in Project. It then runs
 * UpdateOthers, UpdateNodes, UpdateLinks and UpdateOptions in that order. Each of these builds
 * converters that pair parsed project properties with entity properties and processes them through
 * the shared Context. Context, Project and SwmmHydraulicModel are set at the start of Update and
 * read by every private step, so those steps only work once Update has set them. Failures inside
 * the main step reach the caller as a NotSupportedException, and the extracted files are deleted
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using FendaVia.Influx.Configuration;
using FendaVia.Influx.Core;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Properties;
using FendaVia.Influx.SummerNet.Configuration.Converter;
using FendaVia.Influx.Swmm.Project;

namespace FendaVia.Influx.Swmm.Configuration
{
    using Converter;
    using Influx.Swmm.Project.Model;
    using FendaVia.Influx.Swmm.Entities;
    using FendaVia.Influx.Configuration.Data;
    using FendaVia.Influx.Configuration.Data.Converter;
    using DividerType = Project.Model.Divider.DividerType;
    using OrificeType = Project.Model.Orifice.OrificeType;
    using Pollutant = Project.Model.Pollutant;
    using Pump = Project.Model.Pump;
    using XSection = Project.Model.XSection;
    using OutfallType = Project.Model.Outfall.OutfallType;
    using Curve = Influx.Swmm.Entities.Curve;
    using CurveType = Influx.Swmm.Entities.CurveType;
    using Pattern = Influx.Swmm.Entities.Pattern;
    using PatternType = Influx.Swmm.Entities.PatternType;
    using SectionShape = Influx.Swmm.Entities.SectionShape;
    using Storage = Influx.Swmm.Project.Model.Storage;
    using StorageCurveType = Influx.Swmm.Entities.StorageCurveType;
    using Subcatchment = Influx.Swmm.Entities.Subcatchment;
    using Transect = Influx.Swmm.Entities.Transect;
    using Weir = Influx.Swmm.Project.Model.Weir;
    using WeirType = Influx.Swmm.Entities.WeirType;
    using OutletType = Influx.Swmm.Entities.OutletType;
    using File = System.IO.File;

    /// <summary>
    /// Implements IConfigurationImport for updates of an existing model only; a plain import is
    /// refused.
    /// </summary>
    public class SwmmImportHydraulic : IConfigurationImport
    {
        public SwmmImportHydraulic()
        {
            // Both lookup tables start empty for each instance; their setters are private, so
            // outside code can read and change entries but cannot swap the dictionaries
            // themselves.
            this.CurveProcessed = new Dictionary<string, Curve>();
            this.TransectProcessed = new Dictionary<string, Transect>();
        }
        /// <summary>
        /// The entity being updated; Update looks it up by id before any other step reads it.
        /// </summary>
        public SwmmHydraulicModel SwmmHydraulicModel { get; set; }

        public Dictionary<string, Transect> TransectProcessed
        {
            get; private set;
        }

        public Dictionary<string, Curve> CurveProcessed
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by Update, then used by ExtractZippedFiles for the working directory and by every
        /// converter's Process call.
        /// </summary>
        private IConfigurationImportContext Context { get; set; }

        /// <summary>
        /// Parsed .inp content, null until Update reads the main file, so the UpdateOthers,
        /// UpdateNodes, UpdateLinks and UpdateOptions steps must run after that read.
        /// </summary>
        private SwmmProject Project { get; set; }

        /// <summary>
        /// Creating a model from an archive is not offered by this importer; only Update does work.
        /// </summary>
        public void Import(IConfigurationImportContext context, byte[] fileContent)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// entityTargetId must match exactly one SwmmHydraulicModel in Context.AllEntities, because
        /// Single throws on none or on several. That throw happens before the try block, so it
        /// reaches the caller without the NoUpdated wrapping.
        /// </summary>
        public void Update(IConfigurationImportContext context, Guid entityTargetId, byte[] fileContent)
        {
            this.Context = context;
            this.SwmmHydraulicModel = this.Context.AllEntities.OfType<SwmmHydraulicModel>().Single(e => e.Id == entityTargetId);
            // The working directory must exist before ExtractZippedFiles writes the uploaded zip
            // into it.
            PathHelper.CreateDirectoriesIfNotExists(new[] { this.Context.WorkingDirectory });

            var fileList = this.ExtractZippedFiles(fileContent);

            // Filter files are matched by exact file name with case ignored, so NODE.CSV counts
            // but nodes.csv does not; when several entries share the name, the first one wins.
            var nodeFilter = fileList.FirstOrDefault(f => f.Name.Equals("node.csv", StringComparison.OrdinalIgnoreCase));
            var linkFilter = fileList.FirstOrDefault(f => f.Name.Equals("link.csv", StringComparison.OrdinalIgnoreCase));

            // A model that was imported with filters must be updated with at least one node or
            // link list; an archive with neither is refused. This check runs before the try block,
            // so its exception reaches the caller without the NoUpdated wrapping, and it deletes
            // the extracted files itself.
            if (this.SwmmHydraulicModel.FilterApplied && linkFilter is null && nodeFilter is null)
            {
                Array.ForEach(fileList, file => file.Delete());
                throw new NotSupportedException(SwmmResources.FiltersNotFound);
            }

            // The flag records whether this upload carried any list, and it is changed before the
            // try block, so a later failure does not restore the old value on the object. Example:
            // a filtered model updated with only link.csv stays filtered, while an unfiltered
            // model given no lists stays unfiltered.
            this.SwmmHydraulicModel.FilterApplied = nodeFilter != null || linkFilter != null;

            try
            {
                // First throws when the archive has no .inp file; the update is then refused like
                // any other failure below.
                var mainInpFile = fileList.First(f => f.Extension.Equals(".inp", StringComparison.InvariantCultureIgnoreCase));

                // Checked after the archive is read but before parsing; every node converter in
                // UpdateNodes receives this projection.
                if (this.SwmmHydraulicModel.Projection is null)
                {
                    throw new NotSupportedException(SwmmResources.ProjectionRequired);
                }

                // The message is reported before parsing the .inp file.
                this.Context.ReportMessage(SwmmResources.LoadingModel);
                this.Project = ProjectReader.Read(mainInpFile.FullName);

                // Both lists default to empty rather than null, so the Update steps always receive
                // an array; with no filter file they get an empty one.
                var nodeJunctionFiltered = new List<string>();
                List<string> linksFiltered = new List<string>();

                if (linkFilter != null)
                {
                    // Each line of link.csv is taken as one link name and compared as written with
                    // the project's link NameId values; blank lines and surrounding spaces are
                    // kept as they are.
                    linksFiltered = File.ReadAllLines(linkFilter.FullName).ToList();
                }

                if (nodeFilter != null)
                {
                    nodeJunctionFiltered = File.ReadAllLines(nodeFilter.FullName).ToList();

                    // When both lists are given, the nodes at either end of every listed link are
                    // added. Example: node.csv holds J3 and link.csv holds C1, which runs from J1
                    // to J2; outlet names are added first, then inlet names, so the list becomes
                    // J3, J2, J1, and Distinct drops any repeats.
                    if (linkFilter != null)
                    {
                        // This query is deferred, so each of the two Select calls below runs the
                        // Contains search over the link list again.
                        var linksImported = this.Project.ProjectLinks.Where(e => linksFiltered.Contains(e.NameId));
                        nodeJunctionFiltered.AddRange(linksImported.Select(e => e.OutletNodeName));
                        nodeJunctionFiltered.AddRange(linksImported.Select(e => e.InletNodeName));
                        nodeJunctionFiltered = nodeJunctionFiltered.Distinct().ToList();
                    }
                }

                // Steps run in this order: other objects first (patterns, curves, transects,
                // rules, sections, subcatchments and pollutants), then nodes, then links, then
                // options. Any throw stops the remaining steps and skips the save below.
                this.UpdateOthers(linksFiltered.ToArray());
                this.UpdateNodes(nodeJunctionFiltered.ToArray());
                this.UpdateLinks(linksFiltered.ToArray());
                this.UpdateOptions();

                // The raw bytes of the input file are kept on the model as well as being parsed
                // into Project, once the update went through, so a refused file leaves them as
                // they were.
                this.SwmmHydraulicModel.FileContent = File.ReadAllBytes(mainInpFile.FullName);

                // The version is the current UTC time written in the current culture's format, so
                // its text depends on the culture of the process.
                this.SwmmHydraulicModel.ModelVersion = DateTime.UtcNow.ToString(CultureInfo.CurrentCulture);
                // The entity is saved only when every step above succeeded.
                this.Context.UpdateEntity(this.SwmmHydraulicModel);
            }
            catch (Exception e)
            {
                // Every failure in the try block reaches the caller as a NotSupportedException
                // whose message embeds the original message, including a missing .inp file, a
                // missing projection and refused time series; the original exception is not
                // attached as inner exception.
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, SwmmResources.NoUpdated, e.Message));
            }
            finally
            {
                // Runs on success and failure alike; the File.Exists check skips files that are
                // already gone.
                foreach (var file in fileList)
                {
                    if (File.Exists(file.FullName))
                    {
                        File.Delete(file.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the uploaded bytes to catchs.zip in the working directory and unzips them into a
        /// new GUID-named subdirectory, so each call extracts into a fresh folder. It then returns
        /// the extracted paths as FileInfo objects, after dropping any null paths returned by
        /// ZipHelper.
        /// </summary>
        private FileInfo[] ExtractZippedFiles(byte[] fileContent)
        {
            var uploadedFileContentFileName = Path.Combine(this.Context.WorkingDirectory, "catchs.zip");
            var outputDirectory = Path.Combine(this.Context.WorkingDirectory, Guid.NewGuid().ToString());

            var fileList = new List<string>();
            try
            {
                File.WriteAllBytes(uploadedFileContentFileName, fileContent);
                fileList = ZipHelper.UnZipFile(uploadedFileContentFileName, outputDirectory).ToList();
                fileList.RemoveAll(f => f is null);
            }
            catch (Exception)
            {
                // Rethrows the exception unchanged; the finally block below still runs.
                throw;
            }
            finally
            {
                // The zip copy is removed whether or not extraction worked; only the extracted
                // files remain, for Update to use and delete.
                File.Delete(uploadedFileContentFileName);
            }

            return fileList.Select(e => new FileInfo(e)).ToArray();
        }

        private void UpdateOptions()
        {
            // UseElevationOffset becomes true only when LINK_OFFSETS is exactly ELEVATION in a
            // case-sensitive comparison; any other returned value gives false.
            var linkOffset = this.Project.Options.GetProperty("LINK_OFFSETS");
            this.SwmmHydraulicModel.UseElevationOffset = linkOffset == "ELEVATION";
        }

        /// <summary>
        /// Processes patterns, curves, transects, control rules, cross sections, subcatchments and
        /// pollutants. Only the cross sections are limited by linkFilter, which Update passes as an
        /// array that is empty when no link.csv came with the upload.
        /// </summary>
        private void UpdateOthers(string[] linkFilter)
        {
            //create the map between the entity and model values for this particular case.
            //We do not import time series, this is forbidden for now
            var patternObjectDictionnaryConfig = SwmmHydraulicObjectConverter<Project.Model.Pattern, Pattern>.Create(this.SwmmHydraulicModel, this.Project);
            // Each Add pairs a property of the parsed project object with the entity property it
            // maps to; Process then runs the collected mapping through Context.
            patternObjectDictionnaryConfig.Add(model => model.Name, entity => entity.Name);
            patternObjectDictionnaryConfig.Add(model => model.Type, entity => entity.PatternType);
            patternObjectDictionnaryConfig.Add(model => model.PatternData, entity => entity.Values);
            patternObjectDictionnaryConfig.Process(this.Context);

            var curveObjectDictionaryConfig = SwmmHydraulicObjectConverter<Project.Model.Curve, Curve>.Create(this.SwmmHydraulicModel, this.Project);
            curveObjectDictionaryConfig.Add(model => model.Name, entity => entity.Name);
            curveObjectDictionaryConfig.Add(model => model.Type, entity => entity.CType);
            curveObjectDictionaryConfig.Add(model => model.PatternData, entity => entity.Values);
            curveObjectDictionaryConfig.Process(this.Context);

            // Time series are refused whether they are defined in the project's own list or named
            // by any outfall; a blank or whitespace-only TSName does not count. The check comes
            // after patterns and curves, so their Process calls have already run when this throws,
            // and Update then wraps the throw in its NoUpdated error.
            if (this.Project.TimeSeries.Count > 0 ||
                this.Project.ProjectNodes
                .OfType<Project.Model.Outfall>()
                .Count(e => !string.IsNullOrWhiteSpace(e.TSName)) > 0)
            {
                // The message is also reported to the context, apart from the exception that
                // Update wraps.
                this.Context.ReportMessage(SwmmResources.ImportTimeSerieForbidden);
                throw new NotSupportedException(SwmmResources.ImportTimeSerieForbidden);
            }

            var transectConfigDictionnaryConfig = SwmmHydraulicObjectConverter<Project.Model.Transect, Transect>.Create(this.SwmmHydraulicModel, this.Project);
            transectConfigDictionnaryConfig.Add(model => model.NameId, entity => entity.Name);
            transectConfigDictionnaryConfig.Add(model => model.Values, entity => entity.Values);
            transectConfigDictionnaryConfig.Process(this.Context);

            // Control rules use a converter type with a single generic argument, are not filtered,
            // and map only NameId and OrderPosition.
            var dictionaryConfigRule = SwmmHydraulicRuleConverter<Influx.Swmm.Entities.ControlRule>.Create(this.SwmmHydraulicModel, this.Project);
            dictionaryConfigRule.Add(model => model.NameId, entity => entity.Name);
            dictionaryConfigRule.Add(model => model.OrderPosition, entity => entity.OrderPosition);

            dictionaryConfigRule.Process(this.Context);

            //Do not select section link when we do not select the link to import
            if (linkFilter != null)
            {
                var sectionObjectHydraulicConfigDictionnary = SwmmHydraulicObjectConverter<Project.Model.XSection, Influx.Swmm.Entities.XSection>.Create(this.SwmmHydraulicModel, this.Project);
                sectionObjectHydraulicConfigDictionnary.Add(model => model.NameId, solution => solution.Name);
                sectionObjectHydraulicConfigDictionnary.Add(model => model.Shape, solution => solution.SectionType);
                sectionObjectHydraulicConfigDictionnary.Add(model => model.BarrelParameters, solution => solution.Barrel);
                sectionObjectHydraulicConfigDictionnary.Add(model => model.GeoParameters, solution => solution.GeometricParameters);
                // Cross sections are filtered by the same link names that UpdateLinks uses.
                sectionObjectHydraulicConfigDictionnary.Process(this.Context, linkFilter);
            }

            // Subcatchments are processed without a filter, even when node or link lists were
            // given; OutId maps to the entity's NodeId.
            var subcatchmentConfigDictionnaryConfig = SwmmHydraulicObjectConverter<Project.Model.Subcatchment, Influx.Swmm.Entities.Subcatchment>.Create(this.SwmmHydraulicModel, this.Project);
            subcatchmentConfigDictionnaryConfig.Add(model => model.NameId, entity => entity.Name);
            subcatchmentConfigDictionnaryConfig.Add(model => model.OutId, entity => entity.NodeId);
            subcatchmentConfigDictionnaryConfig.Add(model => model.PercentImperviousness, entity => entity.PercentImperviousness);
            subcatchmentConfigDictionnaryConfig.Add(model => model.Area, entity => entity.Area);
            subcatchmentConfigDictionnaryConfig.Add(model => model.Width, entity => entity.Width);
            subcatchmentConfigDictionnaryConfig.Add(model => model.Slope, entity => entity.Slope);
            subcatchmentConfigDictionnaryConfig.Add(model => model.Clength, entity => entity.Clength);
            subcatchmentConfigDictionnaryConfig.Add(model => model.RainGage, entity => entity.RainGage);
            subcatchmentConfigDictionnaryConfig.Process(this.Context);

            // Pollutants are also processed without a filter.
            var pollutantConfig = SwmmHydraulicObjectConverter<Project.Model.Pollutant, Influx.Swmm.Entities.Pollutant>.Create(this.SwmmHydraulicModel, this.Project);
            pollutantConfig.Add(model => model.NameId, entity => entity.Name);
            pollutantConfig.Add(model => model.Units, entity => entity.Units);
            pollutantConfig.Add(model => model.RainConcentration, entity => entity.RainConcentration);
            pollutantConfig.Add(model => model.GroundWaterConcentration, entity => entity.GroundWaterConcentration);
            pollutantConfig.Add(model => model.InfiltrationInflowConcentration, entity => entity.InfiltrationInflowConcentration);
            pollutantConfig.Add(model => model.DecayCoefficient, entity => entity.DecayCoefficient);
            pollutantConfig.Add(model => model.SnowOnly, entity => entity.SnowOnly);
            pollutantConfig.Add(model => model.CoPollutant, entity => entity.CoPollutant);
            pollutantConfig.Add(model => model.CoFraction, entity => entity.CoFraction);
            pollutantConfig.Add(model => model.DryWeatherSanitaryFlowConcentration, entity => entity.DryWeatherSanitaryFlowConcentration);
            pollutantConfig.Add(model => model.InitialConcentration, entity => entity.InitialConcentration);

            pollutantConfig.Process(this.Context);
        }

        /// <summary>
        /// Processes junctions, outfalls, storage units and dividers with the same node-name
        /// filter, each through a node converter that also receives the model's projection. For
        /// every node type Latitude maps to CoordinateY and Longitude maps to CoordinateX.
        /// </summary>
        private void UpdateNodes(string[] filter)
        {
            var dictionaryConfigNodeJunction = SwmmHydraulicNodeConverter<Project.Model.Junction, Influx.Swmm.Entities.Junction>.Create(this.SwmmHydraulicModel, this.Project, this.SwmmHydraulicModel.Projection);
            dictionaryConfigNodeJunction.Add(model => model.NameId, entity => entity.Name);
            dictionaryConfigNodeJunction.Add(model => model.InitialDepth, entity => entity.InitialDepth);
            dictionaryConfigNodeJunction.Add(model => model.InvertElevation, entity => entity.InvertElevation);
            dictionaryConfigNodeJunction.Add(model => model.MaxDepth, entity => entity.MaxDepth);
            dictionaryConfigNodeJunction.Add(model => model.PondedArea, entity => entity.PondedArea);
            dictionaryConfigNodeJunction.Add(model => model.SurchargeDepth, entity => entity.SurchargeDepth);
            dictionaryConfigNodeJunction.Add(model => model.Coordinates.Latitude, entity => entity.CoordinateY);
            dictionaryConfigNodeJunction.Add(model => model.Coordinates.Longitude, entity => entity.CoordinateX);
            dictionaryConfigNodeJunction.Process(this.Context, filter);

            var outfallObjectHydraulicConfigDictionary = SwmmHydraulicNodeConverter<Project.Model.Outfall, Influx.Swmm.Entities.Outfall>.Create(this.SwmmHydraulicModel, this.Project, this.SwmmHydraulicModel.Projection);
            outfallObjectHydraulicConfigDictionary.Add(model => model.NameId, entity => entity.Name);
            outfallObjectHydraulicConfigDictionary.Add(model => model.InitialDepth, entity => entity.InitialDepth);
            outfallObjectHydraulicConfigDictionary.Add(model => model.InvertElevation, entity => entity.InvertElevation);
            outfallObjectHydraulicConfigDictionary.Add(model => model.MaxDepth, entity => entity.MaxDepth);
            outfallObjectHydraulicConfigDictionary.Add(model => model.PondedArea, entity => entity.PondedArea);
            outfallObjectHydraulicConfigDictionary.Add(model => model.Type, entity => entity.OutfallType);
            outfallObjectHydraulicConfigDictionary.Add(model => model.FixedStageValue, entity => entity.FixedStageValue);
            outfallObjectHydraulicConfigDictionary.Add(model => model.FlapGate, entity => entity.FlapGate);
            outfallObjectHydraulicConfigDictionary.Add(model => model.Coordinates.Latitude, entity => entity.CoordinateY);
            outfallObjectHydraulicConfigDictionary.Add(model => model.Coordinates.Longitude, entity => entity.CoordinateX);
            outfallObjectHydraulicConfigDictionary.Process(this.Context, filter);

            var storageObjectHydraulicConfigDictionary = SwmmHydraulicNodeConverter<Project.Model.Storage, StorageUnit>.Create(this.SwmmHydraulicModel, this.Project, this.SwmmHydraulicModel.Projection);
            storageObjectHydraulicConfigDictionary.Add(model => model.NameId, entity => entity.Name);
            storageObjectHydraulicConfigDictionary.Add(model => model.InitialDepth, entity => entity.InitialDepth);
            storageObjectHydraulicConfigDictionary.Add(model => model.InvertElevation, entity => entity.InvertElevation);
            storageObjectHydraulicConfigDictionary.Add(model => model.MaxDepth, entity => entity.MaxDepth);
            storageObjectHydraulicConfigDictionary.Add(model => model.PondedArea, entity => entity.PondedArea);
            storageObjectHydraulicConfigDictionary.Add(model => model.EvaporationFactor, entity => entity.EvaporationFactor);
            // Storage units carry their curve parameters and curve type as mapped values.
            storageObjectHydraulicConfigDictionary.Add(model => model.CurveParams, entity => entity.CurveParameters);
            storageObjectHydraulicConfigDictionary.Add(model => model.CurveType, entity => entity.CurveType);
            storageObjectHydraulicConfigDictionary.Add(model => model.Coordinates.Latitude, entity => entity.CoordinateY);
            storageObjectHydraulicConfigDictionary.Add(model => model.Coordinates.Longitude, entity => entity.CoordinateX);
            storageObjectHydraulicConfigDictionary.Process(this.Context, filter);

            var dividerObjectHydraulicConfigDictionary = SwmmHydraulicNodeConverter<Project.Model.Divider, Influx.Swmm.Entities.Divider>.Create(this.SwmmHydraulicModel, this.Project, this.SwmmHydraulicModel.Projection);
            dividerObjectHydraulicConfigDictionary.Add(model => model.NameId, entity => entity.Name);
            dividerObjectHydraulicConfigDictionary.Add(model => model.InitialDepth, entity => entity.InitialDepth);
            dividerObjectHydraulicConfigDictionary.Add(model => model.InvertElevation, entity => entity.InvertElevation);
            dividerObjectHydraulicConfigDictionary.Add(model => model.MaxDepth, entity => entity.MaxDepth);
            dividerObjectHydraulicConfigDictionary.Add(model => model.PondedArea, entity => entity.PondedArea);
            // Dividers map the curve name as a value; curves themselves were processed earlier, in
            // UpdateOthers.
            dividerObjectHydraulicConfigDictionary.Add(model => model.CurveName, entity => entity.CurveName);
            dividerObjectHydraulicConfigDictionary.Add(model => model.DivertedLink, entity => entity.DivertedLink);
            dividerObjectHydraulicConfigDictionary.Add(model => model.Type, entity => entity.DividerType);
            dividerObjectHydraulicConfigDictionary.Add(model => model.Coefficient, entity => entity.Coefficient);
            dividerObjectHydraulicConfigDictionary.Add(model => model.MinFlow, entity => entity.MinFlow);
            dividerObjectHydraulicConfigDictionary.Add(model => model.HeightWeir, entity => entity.HeightWeir);
            dividerObjectHydraulicConfigDictionary.Add(model => model.DividerParams, entity => entity.DividerParams);
            dividerObjectHydraulicConfigDictionary.Add(model => model.Coordinates.Latitude, entity => entity.CoordinateY);
            dividerObjectHydraulicConfigDictionary.Add(model => model.Coordinates.Longitude, entity => entity.CoordinateX);
            dividerObjectHydraulicConfigDictionary.Process(this.Context, filter);
        }

        /// <summary>
        /// Processes conduits, orifices, pumps, weirs and outlets with the same link-name filter.
        /// Only the conduit mapping carries inlet and outlet node names, length and both offsets;
        /// the outlet mapping carries InletOffset only.
        /// </summary>
        private void UpdateLinks(string[] filter)
        {
            var dictionaryConfigConduit = SwmmHydraulicLinkConverter<Project.Model.Conduit, Influx.Swmm.Entities.Conduit>.Create(this.SwmmHydraulicModel, this.Project);
            dictionaryConfigConduit.Add(model => model.Vertices, entity => entity.Vertices);
            dictionaryConfigConduit.Add(model => model.InitFlow, entity => entity.InitFlow);
            dictionaryConfigConduit.Add(model => model.OutletOffset, entity => entity.OutletOffset);
            dictionaryConfigConduit.Add(model => model.InletOffset, entity => entity.InletOffset);
            dictionaryConfigConduit.Add(model => model.InletNodeName, entity => entity.InletNodeName);
            dictionaryConfigConduit.Add(model => model.OutletNodeName, entity => entity.OutletNodeName);
            dictionaryConfigConduit.Add(model => model.Length, entity => entity.Length);
            dictionaryConfigConduit.Process(this.Context, filter);

            var dictionaryConfigOrifice = SwmmHydraulicLinkConverter<Project.Model.Orifice, Influx.Swmm.Entities.Orifice>.Create(this.SwmmHydraulicModel, this.Project);
            dictionaryConfigOrifice.Add(model => model.FlapGate, entity => entity.FlapGate);
            dictionaryConfigOrifice.Add(model => model.Vertices, entity => entity.Vertices);
            dictionaryConfigOrifice.Add(model => model.Type, entity => entity.OrificeType);
            dictionaryConfigOrifice.Add(model => model.CrestHeight, entity => entity.CrestHeight);
            dictionaryConfigOrifice.Add(model => model.DischargeCoef, entity => entity.DischargeCoefficient);
            dictionaryConfigOrifice.Add(model => model.OpenClosetime, entity => entity.OpenCloseTime);
            dictionaryConfigOrifice.Process(this.Context, filter);

            // Pump shutoff and startup depths map to ShutOffDepth and StartUpDepth on the entity.
            var dictionaryConfigSwmmPump = SwmmHydraulicLinkConverter<Pump, Influx.Swmm.Entities.Pump>.Create(this.SwmmHydraulicModel, this.Project);
            dictionaryConfigSwmmPump.Add(model => model.Vertices, entity => entity.Vertices);
            dictionaryConfigSwmmPump.Add(model => model.ShutoffDepth, entity => entity.ShutOffDepth);
            dictionaryConfigSwmmPump.Add(model => model.StartupDepth, entity => entity.StartUpDepth);
            dictionaryConfigSwmmPump.Process(this.Context, filter);

            // Weirs map onto the SwmmWeir entity, with end contraction and end coefficient beyond
            // the orifice-like fields.
            var dictionaryConfigSwmmWeir = SwmmHydraulicLinkConverter<Weir, Influx.Swmm.Entities.SwmmWeir>.Create(this.SwmmHydraulicModel, this.Project);
            dictionaryConfigSwmmWeir.Add(model => model.FlapGate, entity => entity.FlapGate);
            dictionaryConfigSwmmWeir.Add(model => model.Vertices, entity => entity.Vertices);
            dictionaryConfigSwmmWeir.Add(model => model.Type, entity => entity.WeirType);
            dictionaryConfigSwmmWeir.Add(model => model.CrestHeight, entity => entity.CrestHeight);
            dictionaryConfigSwmmWeir.Add(model => model.DischargeCoef, entity => entity.DischargeCoefficient);
            dictionaryConfigSwmmWeir.Add(model => model.EndContraction, entity => entity.EndContraction);
            dictionaryConfigSwmmWeir.Add(model => model.EndCoef, entity => entity.EndCoefficient);
            dictionaryConfigSwmmWeir.Process(this.Context, filter);

            // Outlets are processed last, so a failure here comes after the other link types were
            // processed and still prevents the save in Update.
            var dictionaryConfigOutlet = SwmmHydraulicLinkConverter<Project.Model.Outlet, Influx.Swmm.Entities.Outlet>.Create(this.SwmmHydraulicModel, this.Project);
            dictionaryConfigOutlet.Add(model => model.Vertices, entity => entity.Vertices);
            dictionaryConfigOutlet.Add(model => model.FlapGate, entity => entity.FlapGate);
            dictionaryConfigOutlet.Add(model => model.Type, entity => entity.OutletType);
            dictionaryConfigOutlet.Add(model => model.Coefficient, entity => entity.Coefficient);
            dictionaryConfigOutlet.Add(model => model.Exponent, entity => entity.Exponent);
            dictionaryConfigOutlet.Add(model => model.InletOffset, entity => entity.InletOffset);

            dictionaryConfigOutlet.Process(this.Context, filter);
        }
    }
}
