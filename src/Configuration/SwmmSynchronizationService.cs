/*
 * Reads a SWMM INP file through IInpFileService and builds a hydraulic model of nodes, links and
 * catchments, plus a separate list of branches taken from PROFILE lines. Nodes are built first
 * because links look up their end nodes by Id and read the invert elevation stored in each node's
 * extended properties. Links also raise a node's ground elevation up to the link's roof. Node and
 * catchment coordinates go through the projection system to WGS locations. Numbers are parsed with
 * the invariant culture, so '.' is the decimal separator, and a malformed value throws.
 */
namespace FendaVia.Influx.Swmm.Configuration
{
    using Model.Hydraulic;
    using FendaVia.Em2s;
    using FendaVia.Influx.Swmm.Entities;
    using Spatial;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Swmm synchronization service
    /// </summary>
    /// <seealso cref="FendaVia.Influx.Swmm.Configuration.ISwmmSynchronizationService" />
    public class SwmmSynchronizationService : ISwmmSynchronizationService
    {
        /// <summary>
        /// Generates the model structure from the INP file.
        /// </summary>
        /// <param name="inpFileService">The INP file service.</param>
        /// <param name="projectionSystem">The projection system.</param>
        /// <returns>The model structure</returns>
        public HydraulicModelStructure GenerateModelStructure(IInpFileService inpFileService, ProjectionSystem projectionSystem)
        {
            // Order matters: GetLinks changes GroundElevation on the node objects created just
            // before, and SetModel receives those same changed nodes.
            HydraulicModelStructure hydraulicModelStructure = new HydraulicModelStructure();
            var nodes = GetNodes(inpFileService, projectionSystem);
            var links = GetLinks(inpFileService, nodes);
            var catchments = GetCatchments(inpFileService, projectionSystem);
            hydraulicModelStructure.SetModel(nodes, links, catchments);

            return hydraulicModelStructure;
        }

        /// <summary>
        /// Gets the branches extracted from the INP file
        /// </summary>
        /// <param name="inpFileService">Service dealing with the INP file structure</param>
        /// <returns>The branches extracted</returns>
        public List<SwmmBranch> GetBranchesFromInp(IInpFileService inpFileService)
        {
            var result = new List<SwmmBranch>();
            // Each PROFILE line names a branch and lists its links separated by spaces. Lines with
            // the same branch name are merged into one branch.
            foreach (var profile in inpFileService.GetLines("PROFILE"))
            {
                var branchName = profile["Node"];
                // Lines without a Node value produce no branch.
                if (branchName != null)
                {
                    // Quotes are stripped, so "\"Main\"" and "Main" map to the same branch.
                    branchName = branchName.Replace("\"", string.Empty);
                    // Splitting on a single space leaves empty entries where spaces repeat. The
                    // filter drops these and lone quote tokens, and Distinct removes repeats
                    // within one line, so "C1  C2 C1 \"" gives C1, C2.
                    IEnumerable<string> links = profile["Link"].Split(" ")
                        .Where(linkName => !string.IsNullOrWhiteSpace(linkName) && linkName.Trim() != "\"")
                        .Distinct();

                    var existingBranch = result.SingleOrDefault(branch => branch.Name == branchName);
                    if (existingBranch != null)
                    {
                        // Only links the branch does not yet have are appended, keeping first-seen
                        // order across merged lines.
                        existingBranch.LinksConfiguration.AddRange(links.Where(newLink => !existingBranch.LinksConfiguration.Any(existingLink => existingLink == newLink)));
                    }
                    else
                    {
                        // ExternalId is set to the same cleaned name as Name.
                        var newBranch = new SwmmBranch
                        {
                            Name = branchName,
                            LinksConfiguration = links.ToCollection(),
                            ExternalId = branchName
                        };
                        // Each new branch's series objects get localized display names. Merged
                        // lines never rename them.
                        newBranch.LevelTimeSeries.Name = LocalizableString.FromFormatCurrentCulture(SwmmResources.LevelTimeSeries);
                        newBranch.FlowTimeSeries.Name = LocalizableString.FromFormatCurrentCulture(SwmmResources.FlowTimeSeries);
                        newBranch.VolumeTimeSeries.Name = LocalizableString.FromFormatCurrentCulture(SwmmResources.VolumeTimeSeries);
                        newBranch.SpeedTimeSeries.Name = LocalizableString.FromFormatCurrentCulture(SwmmResources.SpeedTimeSeries);
                        result.Add(newBranch);
                    }
                }
            }

            return result;
        }

        private Link[] GetLinks(IInpFileService inpFileService, Node[] nodes)
        {
            // LINK_OFFSETS decides in GetLink whether offsets are absolute elevations or depths
            // above the node invert.
            string linkOffsets = inpFileService.GetOptionValue("LINK_OFFSETS");
            // Cross-section lines are read once and shared by every section, matched to links by
            // name.
            var heights = inpFileService.GetLines("XSECTIONS");

            var result = new List<Link>();
            // Sections are appended in a fixed order. OUTLET entries are typed as conduits.
            result.AddRange(GetLinksFromSection(inpFileService, "WEIR", LinkType.Weir, linkOffsets, heights, nodes));
            result.AddRange(GetLinksFromSection(inpFileService, "CONDUITS", LinkType.Conduit, linkOffsets, heights, nodes));
            result.AddRange(GetLinksFromSection(inpFileService, "PUMPS", LinkType.Pump, linkOffsets, heights, nodes));
            result.AddRange(GetLinksFromSection(inpFileService, "ORIFICE", LinkType.Orifice, linkOffsets, heights, nodes));
            result.AddRange(GetLinksFromSection(inpFileService, "OUTLET", LinkType.Conduit, linkOffsets, heights, nodes));

            return result.ToArray();
        }

        private IEnumerable<Link> GetLinksFromSection(IInpFileService inpFileService, string sectionName, LinkType linkType, string linkOffsets, InpLine[] heights, Node[] nodes)
        {
            var result = new List<Link>();
            var elements = inpFileService.GetLines(sectionName);
            foreach (InpLine element in elements)
            {
                var link = GetLink(element, linkType, linkOffsets, heights, nodes);
                // Length is set only when the section has that column, so links without it keep
                // the Link default.
                if (element.HasColumn("Length"))
                {
                    link.Length = double.Parse(element["Length"], CultureInfo.InvariantCulture);
                }

                result.Add(link);
            }

            return result;
        }

        private Link GetLink(InpLine line, LinkType linkType, string linkOffsets, InpLine[] heights, Node[] nodes)
        {
            // Ids are compared exactly. A missing node gives null, which leads to invert 0 and no
            // ground elevation change.
            Node upstreamNode = nodes.FirstOrDefault(x => x.Id.Equals(line["From Node"]));
            Node downstreamNode = nodes.FirstOrDefault(x => x.Id.Equals(line["To Node"]));

            var inLevel = GetInvertElevationFromNode(upstreamNode);
            var outLevel = GetInvertElevationFromNode(downstreamNode);

            double upstreamInvert = 0;
            double downstreamInvert = 0;
            double inOffset = 0;
            double outOffset = 0;

            // The first column present among "In Offset", "Offset" and "CrestHt" supplies the
            // upstream offset. Without any of them the offset is 0.
            if (line.HasColumn("In Offset"))
            {
                inOffset = double.Parse(line["In Offset"], CultureInfo.InvariantCulture);
            }
            else if (line.HasColumn("Offset"))
            {
                inOffset = double.Parse(line["Offset"], CultureInfo.InvariantCulture);
            }
            else if (line.HasColumn("CrestHt"))
            {
                inOffset = double.Parse(line["CrestHt"], CultureInfo.InvariantCulture);
            }

            if (line.HasColumn("Out Offset"))
            {
                outOffset = double.Parse(line["Out Offset"], CultureInfo.InvariantCulture);
            }

            // In ELEVATION mode an offset of 12.5 makes the invert 12.5, and 0 falls back to the
            // node invert. In the other mode, a node invert of 10 plus an offset of 0.3 gives
            // 10.3.
            if (linkOffsets == "ELEVATION")
            {
                upstreamInvert = inOffset == 0 ? inLevel : inOffset;
                downstreamInvert = outOffset == 0 ? outLevel : outOffset;
            }
            else
            {
                upstreamInvert = inLevel + inOffset;
                downstreamInvert = outLevel + outOffset;
            }

            // The roof is the invert plus Geom1 of the matching cross-section, so 10.3 + 1.2 gives
            // 11.5. With no cross-section the roof equals the invert.
            var height = heights.FirstOrDefault(h => h["Link"] == line["Name"]);
            var upstreamRoof = upstreamInvert;
            var downstreamRoof = downstreamInvert;
            if (height != null)
            {
                var heightValue = double.Parse(height["Geom1"], CultureInfo.InvariantCulture);
                upstreamRoof = upstreamInvert + heightValue;
                downstreamRoof = downstreamInvert + heightValue;
            }

            // Nodes are shared by all their links, so a node ends at the highest roof among them.
            // A node at -1 (no MaxDepth) is lifted by the first link that touches it.
            if (upstreamNode != null && upstreamNode.GroundElevation < upstreamRoof)
            {
                upstreamNode.GroundElevation = upstreamRoof;
            }

            if (downstreamNode != null && downstreamNode.GroundElevation < downstreamRoof)
            {
                downstreamNode.GroundElevation = downstreamRoof;
            }

            return new Link
            {
                Id = line["Name"],
                Type = linkType,
                DownstreamNode = downstreamNode,
                UpstreamNode = upstreamNode,
                DownstreamNodeId = downstreamNode?.Id,
                UpstreamNodeId = upstreamNode?.Id,
                UpstreamInvert = upstreamInvert,
                DownstreamInvert = downstreamInvert,
                UpstreamRoof = upstreamRoof,
                DownstreamRoof = downstreamRoof
            };
        }

        /// <summary>
        /// Returns 0 when the node is null or has no stored invert, which treats that end as
        /// sitting at elevation 0.
        /// </summary>
        private double GetInvertElevationFromNode(Node node)
        {
            if (node == null)
            {
                return 0;
            }

            return node.ExtendedProperties.GetDouble("InvertElevation") ?? 0;
        }

        private IEnumerable<Node> GetNodesFromSection(IInpFileService inpFileService, string sectionName, NodeType nodeType, ProjectionSystem projectionSystem)
        {
            var result = new List<Node>();

            var nodes = inpFileService.GetLines(sectionName);

            // Coordinates are optional. Without a COORDINATE section, nodes get no Location.
            InpLine[] coordinates = null;
            if (inpFileService.HasSection("COORDINATE"))
            {
                coordinates = inpFileService.GetLines("COORDINATE");
            }

            foreach (InpLine line in nodes)
            {
                // Every node line must have a parsable Elevation.
                var elevation = double.Parse(line["Elevation"], CultureInfo.InvariantCulture);
                double? maxDepth = null;
                if (line.HasColumn("MaxDepth"))
                {
                    maxDepth = double.Parse(line["MaxDepth"], CultureInfo.InvariantCulture);
                }
                // Without MaxDepth the ground elevation is -1, so any link roof above -1 replaces
                // it. With elevation 100 and MaxDepth 4 it is 104.
                var newNode = new Node
                {
                    Id = line["Name"],
                    Type = nodeType,
                    GroundElevation = !maxDepth.HasValue ? -1 : elevation + maxDepth.GetValueOrDefault()
                };
                // The invert is stored as an invariant-culture string and read back by
                // GetInvertElevationFromNode.
                newNode.ExtendedProperties.Add("InvertElevation", elevation.ToString(CultureInfo.InvariantCulture));

                if (coordinates != null)
                {
                    // Only the first coordinate line with the node's name is used. A node without
                    // one keeps no Location.
                    InpLine coordinate = coordinates.FirstOrDefault(x => x["Node"].Equals(line["Name"]));

                    if (coordinate != null)
                    {
                        var xcoord = double.Parse(coordinate["X-Coord"], CultureInfo.InvariantCulture);
                        var ycoord = double.Parse(coordinate["Y-Coord"], CultureInfo.InvariantCulture);
                        // The converted point is stored latitude first, then longitude.
                        var geoCoordinates = projectionSystem.ConvertToWgs(xcoord, ycoord);

                        newNode.Location = new Location(geoCoordinates.Latitude, geoCoordinates.Longitude);
                    }
                }

                result.Add(newNode);
            }

            return result;
        }

        private Node[] GetNodes(IInpFileService inpFileService, ProjectionSystem projectionSystem)
        {
            var result = new List<Node>();

            // DIVIDER nodes are typed as junctions and OUTFALL nodes as boundaries. Node order
            // follows this section order.
            result.AddRange(GetNodesFromSection(inpFileService, "JUNC", NodeType.Junction, projectionSystem));
            result.AddRange(GetNodesFromSection(inpFileService, "OUTFALL", NodeType.Boundary, projectionSystem));
            result.AddRange(GetNodesFromSection(inpFileService, "DIVIDER", NodeType.Junction, projectionSystem));
            result.AddRange(GetNodesFromSection(inpFileService, "STORAGE", NodeType.Storage, projectionSystem));

            return result.ToArray();
        }

        private Catchment[] GetCatchments(IInpFileService inpFileService, ProjectionSystem projectionSystem)
        {
            var result = new List<Catchment>();

            var polygons = inpFileService.GetLines("POLYGON");
            // One catchment is created per SUBCATCHMENT name, even when it has no polygon.
            var catchmentIds = inpFileService.GetValues("SUBCATCHMENT", "Name");

            foreach (var name in catchmentIds)
            {
                var newCatchment = new Catchment
                {
                    Id = name,
                    Polygon = new List<Location>()
                };

                if (inpFileService.HasSection("POLYGON"))
                {
                    // The polygon lines are filtered for each catchment, and the vertices are
                    // added in file order.
                    var subcatchmentPolygons = polygons.Where(x => x["Subcatchment"].Equals(name));
                    foreach (InpLine polygon in subcatchmentPolygons)
                    {
                        var xcoord = double.Parse(polygon["X-Coord"], CultureInfo.InvariantCulture);
                        var ycoord = double.Parse(polygon["Y-Coord"], CultureInfo.InvariantCulture);
                        var geoCoordinates = projectionSystem.ConvertToWgs(xcoord, ycoord);
                        newCatchment.Polygon.Add(new Location(geoCoordinates.Latitude, geoCoordinates.Longitude));
                    }
                }

                result.Add(newCatchment);
            }

            return result.ToArray();
        }
    }
}
