/*
 * Moves SWMM hotstart files from a previous run's folder into the current run's folder, then
 * parses the main binary hotstart file and overwrites chosen node values in place with initial
 * conditions. LoadHotstart walks the header, the runoff section and the node part of the routing
 * section in file order, recording where each node's depth and pollutant values sit.
 * UpdateInitialConditions then reads the latest sample for each configured storage condition and
 * writes it as a 4-byte float at the recorded offset. LoadHotstart must run first on the same
 * instance, because it sets the file name, flow factor and pollutant list that later calls use.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Swmm.Configuration;
using FendaVia.Influx.Swmm.Execution.HotStart;
using FendaVia.Influx.Swmm.Project;
using FendaVia.Influx.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace FendaVia.Influx.Swmm.Execution
{
    internal class SwmmHotstartFileService : ISwmmHotstartFileService
    {
        /// <summary>
        /// Identifier compared with the first FileStamp.Length characters of the file; any other
        /// identifier makes LoadHotstart throw NotSupportedException.
        /// </summary>
        private const string FileStamp = "SWMM5-HOTSTART4";
        /// <summary>
        /// Factor set by LoadHotstart from the context and multiplied into every flow read in
        /// ReadRouting.
        /// </summary>
        double flowUnitConversion;
        /// <summary>
        /// Path set by LoadHotstart and reused by WriteValueToFile, so writes go to the file that
        /// was last loaded.
        /// </summary>
        string hotstartFilename;
        /// <summary>
        /// Project pollutant lines; ReadRouting names node pollutants by index into this array, so
        /// its order must match the file's pollutant order.
        /// </summary>
        InpLine[] pollutantsLines = [];

        /// <summary>
        /// Returns only the file name of the copied main file, such as "input_hotstart_12.hsf" for
        /// previous run 12, or an empty string when the previous run left no output_hotstart.hsf.
        /// </summary>
        public string SetupHotstart(
            SwmmHydraulicModelExecution currentRun, 
            SwmmHydraulicModelExecution previousRun, 
            IEnumerable<string> additionalFilesSuffixes)
        {
            ValidationHelper.IsNotNull(currentRun, null);
            ValidationHelper.IsNotNull(previousRun, null);
            
            var hotstartInputFilename = string.Empty;
            
            TraceSource.TraceInformation("Copying previous run saved data to current run folder"); 
            
            //setup main hotstart file
            var previousRunSavedDataFile = Path.Combine(previousRun.RunDirectory, "output_hotstart.hsf");
            // A missing main file is not an error; the empty return value tells the caller there
            // is no main hotstart input.
            if (File.Exists(previousRunSavedDataFile))
            {
                hotstartInputFilename = $"input_hotstart_{previousRun.RunNumber}.hsf";
                var savedDataFileInCurrentRunDir = Path.Combine(currentRun.RunDirectory, hotstartInputFilename);
                // The two-argument File.Copy does not overwrite, so it throws if the current run
                // folder already holds this file.
                File.Copy(previousRunSavedDataFile, savedDataFileInCurrentRunDir);
            }
            //setup complementary hotstart file (multilayer support)
            HandleAdditionalHotstartFiles(previousRun, currentRun, additionalFilesSuffixes);
            TraceSource.TraceInformation($"Previous run saved data copied from '{previousRun.RunDirectory}' to '{currentRun.RunDirectory}'");
            return hotstartInputFilename;
        }
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        public HotStartFileContent LoadHotstart(HotstartUpdateContext hotstartUpdateContext) 
        {
            var loadedState = new HotStartFileContent();
            // These fields are shared with ReadRouting and the write helpers, so they are set
            // before any reading starts.
            this.hotstartFilename = hotstartUpdateContext.HotstartFilePath;
            this.flowUnitConversion = hotstartUpdateContext.FlowUnitConversion;

            if (string.IsNullOrWhiteSpace(hotstartFilename))
            {
                throw new InvalidOperationException("the filename to read a hotstart can't be null or empty");
            }
            if(File.Exists(hotstartFilename) == false)
            {
                throw new FileNotFoundException($"the hotstart file {hotstartFilename} has not been found");
            }

            using var fileStream = File.Open(hotstartFilename, FileMode.Open);
            using var reader = new BinaryReader(fileStream);
            // Header order is fixed: stamp, subcatchment count, land use count, node count, link
            // count, pollutant count and flow unit; the last five are 4-byte ints read one after
            // another.
            loadedState.Header.FileStamp = new BinaryFilePositionedElement<string>(reader, reader => new string(reader.ReadChars(FileStamp.Length)), FileStamp.Length);
            if(loadedState.Header.FileStamp.Element != FileStamp)
            {
                throw new NotSupportedException($"Hotstart file should be in version {FileStamp}");
            }

            loadedState.Header.CatchmentsNumber = new BinaryFilePositionedElement<int>(reader, reader => reader.ReadInt32(), 4);
            var subcatchments = hotstartUpdateContext.Subcatchments;
            // Each count from the file must equal the project's count, otherwise
            // InvalidOperationException stops the load before any section is read.
            ValidateHeader(subcatchments.Length, loadedState.Header.CatchmentsNumber.Element, "Subcatchments");

            loadedState.Header.LandUse = new BinaryFilePositionedElement<int>(reader, reader => reader.ReadInt32(), 4);
            loadedState.Header.NodesNumber = new BinaryFilePositionedElement<int>(reader, reader => reader.ReadInt32(), 4);

            // Nodes are combined as junctions, outfalls, dividers, then storage; ReadRouting pairs
            // file records with this list by index, so the order must match the file's node order.
            var nodeLines = new List<(InpLine line, string type)>();
            nodeLines.AddRange(hotstartUpdateContext.JunctionNodes.Select(line => (line, "JUNC")));
            nodeLines.AddRange(hotstartUpdateContext.OutfallNodes.Select(line => (line, "OUTFALL")));
            nodeLines.AddRange(hotstartUpdateContext.DividerNodes.Select(line => (line, "DIVIDER")));
            nodeLines.AddRange(hotstartUpdateContext.StorageNodes.Select(line => (line, "STORAGE")));

            ValidateHeader(nodeLines.Count, loadedState.Header.NodesNumber.Element, "Nodes");

            loadedState.Header.LinksNumber = new BinaryFilePositionedElement<int>(reader, reader => reader.ReadInt32(), 4);
            // Links are combined as conduits, weirs, pumps, orifices, then outlets; only their
            // total is checked against the header.
            var linksLines = new List<InpLine>();
            linksLines.AddRange(hotstartUpdateContext.ConduitLinks);
            linksLines.AddRange(hotstartUpdateContext.WeirLinks);
            linksLines.AddRange(hotstartUpdateContext.PumpLinks);
            linksLines.AddRange(hotstartUpdateContext.OrificeLinks);
            linksLines.AddRange(hotstartUpdateContext.OutletLinks);
            ValidateHeader(linksLines.Count, loadedState.Header.LinksNumber.Element, "Links");

            loadedState.Header.PollutantsNumber = new BinaryFilePositionedElement<int>(reader, reader => reader.ReadInt32(), 4);
            pollutantsLines = hotstartUpdateContext.Pollutants;
            ValidateHeader(pollutantsLines.Length, loadedState.Header.PollutantsNumber.Element, "Polluts");
            // The flow unit is read to advance the stream; flow scaling comes from
            // flowUnitConversion instead.
            loadedState.Header.FlowUnit = new BinaryFilePositionedElement<int>(reader, reader => reader.ReadInt32(), 4);
            
            // The runoff section comes before routing in the file, so it must be consumed first
            // even though none of its values are kept.
            ReadRunoff(reader, loadedState.Header, hotstartUpdateContext);
            ReadRouting(reader, loadedState, nodeLines.ToArray());
            
            return loadedState;
        }

        /// <summary>
        /// Each valid value is written to the file immediately, so a failure partway leaves the
        /// earlier values already written.
        /// </summary>
        public void UpdateInitialConditions(SwmmModelRunConfiguration runConfiguration,
            DateTime startTime, 
            HotStartFileContent hotStartFileContent)
        {
            // The window runs from one second before startTime to startTime, and the last sample
            // in it is taken as the value at start.
            var dataQuery = new ModelInputDataQuery(startTime.AddSeconds(-1), startTime, TimeSpan.FromMinutes(1), false);
            foreach(var storageWaterLevelInitialConditions in runConfiguration.StorageWaterLevelInitialConditions)
            {
                foreach(var storageWaterLevelInitialCondition in storageWaterLevelInitialConditions.Conditions) 
                {
                    var value = storageWaterLevelInitialCondition.StorageWaterLevelInput
                                    .GetScalarDataSamples(dataQuery)
                                    .LastOrDefault();
                    // LastOrDefault gives null when the window has no samples, and such conditions
                    // are skipped.
                    if(value is not null && DataSampleHelper.IsValidAndNotMissing(value))
                    { 
                        TraceSource.TraceWarning(StringHelper.FormatInvariantCulture("writing depth value for node {0} : {1}", storageWaterLevelInitialCondition.Name, value.Value));
                        WriteNodeDepth(storageWaterLevelInitialCondition.Name, value.Value, hotStartFileContent);
                    }
                }
            }
            foreach(var storagePollutantInitialConditions in runConfiguration.StoragePollutantInitialConditions)
            {
                foreach(var storagePollutantInitialCondition in storagePollutantInitialConditions.Conditions) 
                {
                    var value = storagePollutantInitialCondition.StorageInput.GetScalarDataSamples(dataQuery).LastOrDefault();
                    if(value is not null && DataSampleHelper.IsValidAndNotMissing(value))
                    { 
                        TraceSource.TraceWarning(StringHelper.FormatInvariantCulture("writing pollutant value for node {0} : {1}", storagePollutantInitialCondition.Name, value.Value));
                        WriteNodePollutant(storagePollutantInitialCondition.Name, storagePollutantInitialCondition.Pollutant, value.Value, hotStartFileContent);
                    }
                }
            }
        }

        /// <summary>
        /// ReadRouting converts depth from a float in feet to meters, so the value is converted
        /// back to feet and narrowed to float before being written over the same 4 bytes.
        /// </summary>
        private void WriteNodeDepth(string nodeId, double depth, HotStartFileContent hotStartFileContent)
        {
            var depthInFeet = StandardUnitsConverter.MetersToFeet(depth);
            var singleValue = Convert.ToSingle(depthInFeet);
            var position = GetNodeStartWritePosition(nodeId, hotStartFileContent);
            WriteValueToFile(streamStartPosition: position, value: singleValue);
        }

        private void WriteNodePollutant(string nodeId, string pollutantName, double concentration, HotStartFileContent hotStartFileContent)
        {
            // Single throws if the node name or the pollutant name matches no entry or more than
            // one.
            var position = hotStartFileContent.Nodes.Single(node => node.Name == nodeId).Pollutants.Single(p => p.Name == pollutantName).Value.Position;
            var singleValue = Convert.ToSingle(concentration);
            WriteValueToFile(streamStartPosition: (int)position, value: singleValue);
        }

        /// <summary>
        /// Each write opens the file, seeks to the absolute offset and writes the 4 bytes of the
        /// float, without changing the file length.
        /// </summary>
        private void WriteValueToFile(float value, int streamStartPosition)
        {
            using var fileStream = File.Open(hotstartFilename, FileMode.Open);
            using var writer = new BinaryWriter(fileStream);
            writer.Seek(streamStartPosition, SeekOrigin.Begin);
            writer.Write(BitConverter.GetBytes(value));
        }

        private int GetNodeStartWritePosition(string nodeId, HotStartFileContent hotStartFileContent)
        {
            return (int)hotStartFileContent.Nodes.Single((node) => node.Name == nodeId).Depth.Position;
        }

        /// <summary>
        /// A subcatchment has groundwater when a groundwater line's first column equals the
        /// subcatchment line's first column.
        /// </summary>
        private bool HasGroundwater(InpLine catchmentLine, HotstartUpdateContext hotstartUpdateContext)
        {
            return hotstartUpdateContext.Groundwaters is not null && hotstartUpdateContext.Groundwaters.Any(groundWater => groundWater[0] == catchmentLine[0]);
        }

        /// <summary>
        /// The ninth column of a subcatchment line names its snow pack, so lines with eight or
        /// fewer columns never have one.
        /// </summary>
        private bool HasSnowPack(InpLine catchmentLine, HotstartUpdateContext  hotstartUpdateContext)
        {
            return  catchmentLine.ColumnCount > 8 &&
                    hotstartUpdateContext.SnowPacks is not null && hotstartUpdateContext.SnowPacks.Any(snowPack => snowPack[0] == catchmentLine[8]);
        }

        /// <summary>
        /// Consumes 4 doubles when the subcatchment has groundwater, and stops at the first NaN
        /// without reading the rest.
        /// </summary>
        private void ReadGroundwater(BinaryReader reader, HotstartUpdateContext hotstartUpdateContext, InpLine catchmentLine)
        {
            if (HasGroundwater(catchmentLine, hotstartUpdateContext))
            {
                for (int groundWaterIndex = 0; groundWaterIndex < 4; groundWaterIndex++)
                {
                    var moisture = reader.ReadDouble(); // Moisture Content watershed percent
                    if (double.IsNaN(moisture))
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Consumes 3 groups of 5 doubles (15 doubles, 120 bytes) when a snow pack is present, and
        /// stops at the first NaN.
        /// </summary>
        private void ReadSnowPack(BinaryReader reader, HotstartUpdateContext hotstartUpdateContext, InpLine catchmentLine)
        {
            if (HasSnowPack(catchmentLine, hotstartUpdateContext))
            {
                for (int snowPackIndex = 0; snowPackIndex < 3; snowPackIndex++)
                {
                    for (int snowPackPropertyIndex = 0; snowPackPropertyIndex < 5; snowPackPropertyIndex++)
                    {
                        var value = reader.ReadDouble(); // Snowpack value
                        if (double.IsNaN(value))
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One catchment record holds doubles in this order: 3 surface depths, 1 further value, 6
        /// soil moisture values, optional groundwater, optional snow pack, then pollutant data. For
        /// example, with no groundwater, no snow pack and no pollutants, that is 10 doubles (80
        /// bytes). A NaN ends the read of this record at that point.
        /// </summary>
        private void ReadRunOffCatchment(BinaryReader reader, HotStartHeader header, HotstartUpdateContext hotstartUpdateContext, InpLine catchmentLine)
        {
            const int SurfaceDepthCount = 3;
            var simdepth = new double[SurfaceDepthCount];
            for (var simdepthIndex = 0; simdepthIndex < SurfaceDepthCount; simdepthIndex++)
            {
                var value = reader.ReadDouble(); // Surface water depth
                if(double.IsNaN(value))
                {
                    return;
                }
                simdepth[simdepthIndex] = value;
            }
            
            var value2 = reader.ReadDouble();
            if (double.IsNaN(value2))
            {
                return;
            }

            const int SoilLayerMoisture = 6;
            for (var soillayeridIndex = 0; soillayeridIndex < SoilLayerMoisture; soillayeridIndex++)
            {
                var value3 = reader.ReadDouble(); // Soil Layer Moisture
                if (double.IsNaN(value3))
                {
                    return;
                }
            }
            ReadGroundwater(reader, hotstartUpdateContext, catchmentLine);
            ReadSnowPack(reader, hotstartUpdateContext, catchmentLine);

            if (header.PollutantsNumber.Element > 0)
            {
                ReadRunOffCatchmentPollutants(reader, header);
            }
        }

        /// <summary>
        /// Reads P pollutant masses, then P initial loads, then for each land use P buildup values
        /// and 1 area fraction. For example, with P=2 and 3 land uses that is 2+2+3×3 = 13 doubles
        /// (104 bytes).
        /// </summary>
        private void ReadRunOffCatchmentPollutants(BinaryReader reader, HotStartHeader header)
        {
            for (var pollutantIndex = 0; pollutantIndex < header.PollutantsNumber.Element; pollutantIndex++)
            {
                var value = reader.ReadDouble(); // Pollutant mass
                if (double.IsNaN(value))
                {
                    return;
                }
            }

            for (var pollutantIndex = 0; pollutantIndex < header.PollutantsNumber.Element; pollutantIndex++)
            {
                var value = reader.ReadDouble(); // Initial Pollutant Load
                if (double.IsNaN(value))
                {
                    return;
                }
            }

            for (var landUseIndex = 0; landUseIndex < header.LandUse.Element; landUseIndex++)
            {
                for (var pollutantIndex = 0; pollutantIndex < header.PollutantsNumber.Element; pollutantIndex++)
                {
                    var value = reader.ReadDouble(); // Pollutant Buildup
                    if (double.IsNaN(value))
                    {
                        return;
                    }
                }
                var value2 = reader.ReadDouble(); // Fraction of area covered by this landcover
                if (double.IsNaN(value2))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Indexing Subcatchments by the header count is safe because LoadHotstart has already
        /// checked that both counts are equal.
        /// </summary>
        private void ReadRunoff(BinaryReader reader, HotStartHeader header, HotstartUpdateContext hotstartUpdateContext)
        {
            for (var catchmentIndex = 0; catchmentIndex < header.CatchmentsNumber.Element; catchmentIndex++)
            {
                ReadRunOffCatchment(reader, header, hotstartUpdateContext, hotstartUpdateContext.Subcatchments[catchmentIndex]);
            }
        }

        /// <summary>
        /// Each node record is 4-byte floats: depth, flow, a residence time for storage nodes only,
        /// then one value per pollutant. With 2 pollutants, a storage node takes 20 bytes and any
        /// other node takes 16. Each link record is flow, depth, volume and one float per
        /// pollutant.
        /// </summary>
        private void ReadRouting(BinaryReader reader, HotStartFileContent fileContent, (InpLine line, string type)[] nodeLines) 
        {
            var header = fileContent.Header;
            for (int nodeIndex = 0; nodeIndex < header.NodesNumber.Element; nodeIndex++)
            {
                var node = new NodeContent();
                // The node type comes from this node's position in the combined list, which
                // decides whether the file holds an extra residence-time float.
                node.IsStorage = nodeLines[nodeIndex].type == "STORAGE";
                node.Name = nodeLines[nodeIndex].line[0];
                // Position keeps the offset of the raw float in feet; WriteNodeDepth writes to
                // that offset.
                node.Depth = new BinaryFilePositionedElement<double>(reader, reader => StandardUnitsConverter.FeetToMeters(reader.ReadSingle()), 4);
                node.Flow = new BinaryFilePositionedElement<double>(reader, reader => reader.ReadSingle() * flowUnitConversion, 4);

                if (node.IsStorage)
                {
                    node.Hrt = new BinaryFilePositionedElement<float>(reader, reader => reader.ReadSingle(), 4); // Hydraulic residence time
                }
                for (int pollutantIndex = 0; pollutantIndex < header.PollutantsNumber.Element; pollutantIndex++)
                {
                    node.Pollutants.Add(new PollutantContent()
                    {
                        Value = new BinaryFilePositionedElement<float>(reader, reader => reader.ReadSingle(), 4), // Nodes quality
                        Name = pollutantsLines[pollutantIndex]["Name"]
                    }); 
                }
                fileContent.Nodes.Add(node);
            }

            for (int linkIndex = 0; linkIndex < header.LinksNumber.Element; linkIndex++)
            {
                var flow = (double)reader.ReadSingle();
                var depth = (double)reader.ReadSingle();
                var volume = (double)reader.ReadSingle();

                depth = StandardUnitsConverter.FeetToMeters(depth);

                flow *= flowUnitConversion;

                var pollutants = new List<double>();
                // Links quality
                for (int linkPollutantIndex = 0; linkPollutantIndex < header.PollutantsNumber.Element; linkPollutantIndex++)
                {
                    pollutants.Add(reader.ReadSingle());
                }
                var link = new HotStartLink(depth, flow, volume);
                link.Polluts.AddRange(pollutants);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when the two counts differ; equal counts pass silently.
        /// </summary>
        private void ValidateHeader(int hotstartNumber, int projectNumber, string objectType)
        {
            if (hotstartNumber != projectNumber)
            {
                throw new InvalidOperationException($"The hotstart has {hotstartNumber} {objectType} and the project has {projectNumber}");
            }
        }

        /// <summary>
        /// Copies one file per suffix: for suffix "_2" and previous run 12, output_hotstart_2.hsf
        /// becomes input_hotstart_12_2.hsf. An empty sequence copies nothing, and a missing file
        /// throws FileNotFoundException after any earlier copies have already been made.
        /// </summary>
        private void HandleAdditionalHotstartFiles(
            SwmmHydraulicModelExecution previousRun,
            SwmmHydraulicModelExecution currentRun,
            IEnumerable<string> additionalFilesSuffixes)
        {
            foreach (var hotstartSuffix in additionalFilesSuffixes)
            {
                const string HotstartOutputFilePrefix = "output_hotstart";
                var previousRunHotstartPath = Path.Combine(previousRun.RunDirectory, $"{HotstartOutputFilePrefix}{hotstartSuffix}.hsf");
                if (!File.Exists(previousRunHotstartPath))
                {
                    throw new FileNotFoundException(SwmmResources.ErrorAdditionalFileNotFound.FormatCurrentCulture(previousRunHotstartPath));
                }
                const string InputHotstartFilePrefix = "input_hotstart";
                var hotstartInputFilename = $"{InputHotstartFilePrefix}_{previousRun.RunNumber}{hotstartSuffix}.hsf";

                var saveDataInputsInCurrentRunDir = Path.Combine(currentRun.RunDirectory, hotstartInputFilename);
                File.Copy(previousRunHotstartPath, saveDataInputsInCurrentRunDir);
            }
        }
    }
}
