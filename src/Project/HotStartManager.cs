using FendaVia.Influx.Swmm.Project.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using File = System.IO.File;

namespace FendaVia.Influx.Swmm.Project
{
  /// <summary>
  /// This class is used to read and write hotstart of a SWMM project
  /// </summary>
  public class HotStartManager
  {

    /// <summary>
    /// Internal constructor used by the project to create a read only hotstart
    /// </summary>
    /// <param name="project"></param>
    internal HotStartManager(SwmmProject project)
    {
      // The project is required because every offset and count is taken from its nodes, links and
      // pollutants.
      if (project == null)
        throw new Exception("The project can't be null to create the hotstart");

      Project = project;
      FeetConversion = SwmmEnvironment.DepthUnit;
      FlowConversion = GetConversion();
      Nodes = new List<HotStartNode>();
      Links = new List<HotStartLink>();
    }

    public HotStartManager(string filename, SwmmProject project)
      : this(project)
    {
      if (string.IsNullOrEmpty(filename))
        throw new Exception("Hotstart file name can't be null or empty");

      HotstartFilename = filename;

      // Reading happens in the constructor, so a missing file or a count mismatch fails
      // construction.
      ReadAllHotstart();
    }

    /// <summary>
    /// Gets the nodes.
    /// </summary>
    /// <value>The nodes.</value>
    internal List<HotStartNode> Nodes { get; private set; }

    /// <summary>
    /// Gets the links.
    /// </summary>
    /// <value>The links.</value>
    internal List<HotStartLink> Links { get; private set; }

    private const string FileStamp = "SWMM5-HOTSTART4";
    private string HotstartFilename { get; set; }
    private double FlowConversion { get; set; }
    private double FeetConversion { get; set; }
    private SwmmProject Project { get; set; }

    /// <summary>
    /// Writes the depth of a node into the hotstart file
    /// </summary>
    /// <param name="nodeId">The id of the node</param>
    /// <param name="depth">The depth to write</param>
    public void WriteNodeDepth(string nodeId, double depth)
    {
      // The file stores depth in its own unit as a 4-byte float. Dividing by the project depth
      // factor converts back to that unit, and the float loses precision beyond about 7 digits.
      float value = Convert.ToSingle(depth / FeetConversion);
      int position = GetNodeStartWritePosition(nodeId);
      WriteValueToFile(value, position);
    }

    /// <summary>
    /// Writes the lateral flow of a node into the hotstart file
    /// </summary>
    /// <param name="nodeId">The id of the node</param>
    /// <param name="flow">The flow to write</param>
    public void WriteNodeFlow(string nodeId, double flow)
    {
      float value = Convert.ToSingle(flow / FlowConversion);
      int position = GetNodeStartWritePosition(nodeId);
      position += 4;
      WriteValueToFile(value, position);
    }

    /// <summary>
    /// Writes the hydraulic residence time of a storage node into the hotstart file
    /// Nodes that are not storages are ignored
    /// </summary>
    /// <param name="nodeId">The id of the node</param>
    /// <param name="hrt">The hydraulic residence time to write</param>
    public void WriteNodeResidenceTime(string nodeId, double hrt)
    {
      // Only storage nodes have a residence-time slot. Any other node is skipped silently, so
      // nothing else in the record gets overwritten.
      var foundNode = Project.ProjectNodes.SingleOrDefault(e => e.NameId == nodeId);

      if (foundNode != null && foundNode is Storage)
      {
        float value = Convert.ToSingle(hrt);
        int position = GetNodeStartWritePosition(nodeId);
        position += 8;
        WriteValueToFile(value, position);
      }
    }

    /// <summary>
    /// Writes the concentration of a pollutant in a node into the hotstart file
    /// </summary>
    /// <param name="nodeId">The id of the node</param>
    /// <param name="pollutant">The id of the pollutant</param>
    /// <param name="concentration">The concentration to write</param>
    public void WriteNodePollutant(string nodeId, string pollutant, double concentration)
    {
      float value = Convert.ToSingle(concentration);
      int pollutantIndex = GetPollutantIndex(pollutant);
      int position = GetNodeStartWritePosition(nodeId);
      // Pollutant values follow depth and flow, and for a storage node they also follow the
      // residence time, which adds 4 more bytes.
      position += 8;

      var foundNode = Project.ProjectNodes.SingleOrDefault(e => e.NameId == nodeId);

      if (foundNode != null && foundNode is Storage)
        position += 4;

      position += 4 * pollutantIndex;
      WriteValueToFile(value, position);
    }

    /// <summary>
    /// Writes the depth of a link into the hotstart file
    /// </summary>
    /// <param name="linkId">The id of the link</param>
    /// <param name="depth">The depth to write</param>
    public void WriteLinkDepth(string linkId, double depth)
    {
      float value = Convert.ToSingle(depth / FeetConversion);
      int position = GetLinkStartWritePosition(linkId);
      // In a link record flow comes first and depth second, which is the reverse of a node record.
      // That is why depth sits at offset 4 here.
      position += 4;
      WriteValueToFile(value, position);
    }

    /// <summary>
    /// Writes the flow of a link into the hotstart file
    /// </summary>
    /// <param name="linkId">The id of the link</param>
    /// <param name="flow">The flow to write</param>
    public void WriteLinkFlow(string linkId, double flow)
    {
      float value = Convert.ToSingle(flow / FlowConversion);
      int position = GetLinkStartWritePosition(linkId);
      WriteValueToFile(value, position);
    }

    /// <summary>
    /// Writes the concentration of a pollutant in a link into the hotstart file
    /// </summary>
    /// <param name="linkId">The id of the link</param>
    /// <param name="pollutant">The id of the pollutant</param>
    /// <param name="concentration">The concentration to write</param>
    public void WriteLinkPollutant(string linkId, string pollutant, double concentration)
    {
      float value = Convert.ToSingle(concentration);
      int pollutantIndex = GetPollutantIndex(pollutant);
      int position = GetLinkStartWritePosition(linkId);
      // Pollutants start after three values: flow, depth and fill fraction.
      position += 12;
      position += 4 * pollutantIndex;
      WriteValueToFile(value, position);
    }

    /// <summary>
    /// This function can be used to write the Hotstart file to be used for the next simulation
    /// The start date into SWMM must be the same with the date of the hotstart file
    /// The simulation will start at the same value that was at the end of the last simulation
    /// </summary>
    /// <param name="destinationFile">The filename of the hotstart</param>
    public void WriteHotstartFileFromProject(string destinationFile)
    {
      using (FileStream stream = File.Open(destinationFile, FileMode.Create))
      {
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
          WriteHeader(writer);
          WriteRunOff(writer);
          WriteRouting(writer);
        }
      }
    }

    /// <summary>
    /// This function allow the program to read the data from the hotstart linked with the project
    /// </summary>
    public void ReadAllHotstart()
    {
      if (string.IsNullOrWhiteSpace(HotstartFilename))
        throw new InvalidOperationException("the filename to read a hotstart can't be null or empty");

      if (!File.Exists(HotstartFilename))
        throw new FileNotFoundException(string.Format("the hotstart file {0} has not been found", HotstartFilename));

      using (FileStream stream = File.Open(HotstartFilename, FileMode.Open))
      {
        using (BinaryReader reader = new BinaryReader(stream))
        {
          // The stamp is 15 characters with no length prefix, read exactly as WriteHeader writes
          // it. Any other stamp is rejected before the counts are read.
          if(new string(reader.ReadChars(15))!= FileStamp)
            throw new NotSupportedException(string.Format("Hotstart file should be in version {0}",FileStamp));

          int subcatchments = reader.ReadInt32();
          // Every count must match the project, because record offsets and the per-node storage
          // check depend on project order. A mismatch throws before any data is read.
          ValidateHeader(Project.Subcatchments.Length, subcatchments, "Subcatchments");

          //Read still not implemented
          int landUses = reader.ReadInt32();
          // Land-use data is not read, so only files with zero land uses are accepted.
          ValidateHeader(0, landUses, "LANDUSE");

          int nodes = reader.ReadInt32();
          ValidateHeader(Project.ProjectNodes.Count, nodes, "Nodes");

          int links = reader.ReadInt32();
          ValidateHeader(Project.ProjectLinks.Count, links, "Links");

          int polluts = reader.ReadInt32();
          ValidateHeader(Project.Pollutant.Length, polluts, "Polluts");

          // The flow-unit integer is skipped. The conversion comes from the project options
          // instead.
          reader.ReadInt32(); //Unit flows = no longer needed with the new swmm 5.2 version of hotstart and accessible directly in options.

          Nodes = new List<HotStartNode>();
          Links = new List<HotStartLink>();
          // Nodes and Links are rebuilt from scratch, so a second read replaces earlier results
          // and does not append to them.
          ReadRouting(reader, nodes, links, polluts);
        }
      }
    }

    private void WriteRouting(BinaryWriter writer)
    {      
      // Records are written in project order with no ids, so reading them back only lines up when
      // the node and link order is unchanged.
      foreach (var item in Project.ProjectNodes)
      {
        WriteToFile(writer, item.InitialDepthHotstart / FeetConversion);
        WriteToFile(writer, item.LateralFlowHotstart / FlowConversion);

        if (item is Storage)
        {
          // The residence time is written only for storage nodes, which gives storage records
          // their extra 4 bytes.
          WriteToFile(writer, ((Storage)item).HydraulicResidenceTime);
        }

        for (int i = 0; i < Project.Pollutant.Length; i++)
        {
          // This assumes each item holds at least one value per project pollutant. Fewer values
          // throw an index error partway through the file.
          WriteToFile(writer, item.Pollutants[i]);
        }
      }

      foreach (var item in Project.ProjectLinks)
      {
        WriteToFile(writer, item.LateralFlowHotstart/ FlowConversion);//In links It's the flow
        WriteToFile(writer, item.InitialDepthHotstart / FeetConversion);//In links It's the Depth
        WriteToFile(writer, 1d);//Set to one by default because setting fill fraction is not supported yet

        for (int i = 0; i < Project.Pollutant.Length; i++)
        {
          WriteToFile(writer, item.Pollutants[i]);          
        }
      }
    }
    
    /// <summary>
    /// This function returns the position where the Start point for a node where you can write the data into the file
    /// </summary>
    /// <param name="nodeId"></param>
    /// <returns></returns>
    private int GetNodeStartWritePosition(string nodeId)
    {
      int nodeIndex = GetNodeIndex(nodeId);

      // Only storage nodes carry the extra residence-time value, so each earlier storage node
      // shifts this node's record by 4 bytes.
      int storageNodeBefore = Project.ProjectNodes.Take(nodeIndex).OfType<Storage>().Count() * 4; //This possibilty to add a number after means the node has a added property it only works with storage Hrt.

      int pollutsNode = 4 * Project.Pollutant.Length;

      // The header is 15 stamp bytes plus six 4-byte integers, so node data starts at byte 39.
      // Each node takes 8 bytes for depth and flow plus 4 per pollutant, and every storage node
      // before it adds 4 more. With 2 pollutants and one storage before it, node index 3 starts at
      // 39 + 3*16 + 4 = 91.
      return 15 + 4 * 6 + (nodeIndex * (4 * 2 + pollutsNode)) + storageNodeBefore;

    }

    private int GetLinkStartWritePosition(string linkId)
    {
      int linkIndex = GetLinkIndex(linkId);

      int storageNodeBefore = Project.ProjectNodes.OfType<Storage>().Count() * 4;

      int pollutsNode = 4 * Project.Pollutant.Length;

      // Links come after all node records, so the offset counts every node and every storage node.
      // Each link takes 12 bytes (flow, depth, fill fraction) plus 4 per pollutant. With 5 nodes,
      // one of them storage, and 2 pollutants, link index 1 starts at 39 + 5*16 + 4 + 1*20 = 143.
      return 15 + 4 * 6 + Project.ProjectNodes.Count * (4 * 2 + pollutsNode) + storageNodeBefore + (linkIndex * (4 * 3 + pollutsNode));
    }

    private void WriteToFile(BinaryWriter writer, double value)
    {
      byte[] bytes = BitConverter.GetBytes(Convert.ToSingle(value));
      writer.Write(bytes);
    }

    private void WriteToFile(BinaryWriter writer, int value)
    {
      byte[] bytes = BitConverter.GetBytes(value);
      writer.Write(bytes);
    }

    private void WriteRunOff(BinaryWriter writer)
    {
      foreach (var item in Project.Subcatchments)
      {
      }
    }

    private void WriteHeader(BinaryWriter writer)
    {
      writer.Write(Encoding.ASCII.GetBytes(FileStamp));
      
      WriteToFile(writer, Project.Subcatchments.Length);
      WriteToFile(writer, 0);
      WriteToFile(writer, Project.ProjectNodes.Count);
      WriteToFile(writer, Project.ProjectLinks.Count);
      WriteToFile(writer, Project.Pollutant.Length);
      // The sixth header integer is the flow unit, which ReadAllHotstart reads but ignores.
      WriteToFile(writer, (int)Project.Options.FlowUnit);
    }

    private int GetNodeIndex(string nodeId)
    {
      var foundNode = Project.ProjectNodes.SingleOrDefault(e => e.NameId == nodeId);

      if (foundNode == null)
        throw new KeyNotFoundException(string.Format("The node {0} cannot be found in the project nodes", nodeId));

      return Project.ProjectNodes.IndexOf(foundNode);
    }

    private int GetPollutantIndex(string pollutantId)
    {
      var foundPoll = Project.Pollutant.SingleOrDefault(e => e.NameId == pollutantId);

      if (foundPoll == null)
        throw new KeyNotFoundException(string.Format("The pollutant {0} cannot be found in the project pollutants", pollutantId));

      return Array.IndexOf(Project.Pollutant, foundPoll);
    }

    private int GetLinkIndex(string linkId)
    {
      var foundLink = Project.ProjectLinks.SingleOrDefault(e => e.NameId == linkId);

      if (foundLink == null)
        throw new ArgumentException(string.Format("The link {0} cannot be found in the project links", linkId));

      return Project.ProjectLinks.IndexOf(foundLink);
    }

    /// <summary>
    /// This function is used to write the value into the file
    /// </summary>
    /// <param name="value"></param>
    /// <param name="streamStartPosition"></param>
    private void WriteValueToFile(float value, int streamStartPosition)
    {
      // The file is reopened for every single value and only the 4 bytes at the offset are
      // overwritten. The file must already exist with the full layout.
      using (FileStream stream = File.Open(HotstartFilename, FileMode.Open))
      {
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
          writer.Seek(streamStartPosition, SeekOrigin.Begin);
          writer.Write(BitConverter.GetBytes(value));
        }
      }
    }

    private void ReadRouting(BinaryReader reader, int nodes, int links, int polluts)
    {
      for (int i = 0; i < nodes; i++)
      {
        // Whether a record holds a residence time is decided from the project node at the same
        // index, not from the file.
        bool isStorage = Project.ProjectNodes[i] is Storage;
        double depth = reader.ReadSingle();
        double flow = reader.ReadSingle();
        double hrt = 0;
        if (isStorage)
        {
          hrt = reader.ReadSingle();
        }

        depth = depth * FeetConversion;
        flow = flow * FlowConversion;

        List<double> pollutantValues = new List<double>();
        for (int a = 0; a < polluts; a++)
        {
          pollutantValues.Add(Convert.ToDouble(reader.ReadSingle()));
        }

        HotStartNode node;

        if (isStorage)
        {
          node = new HotStartStorage(depth, flow, hrt);
        }
        else
        {
          node = new HotStartNode(depth, flow);
        }

        node.Polluts.AddRange(pollutantValues);

        Nodes.Add(node);
      }

      for (int i = 0; i < links; i++)
      {
        double flow = reader.ReadSingle();
        double depth = reader.ReadSingle();
        double fillFraction = reader.ReadSingle();

        depth = depth * FeetConversion;
        flow = flow * FlowConversion;

        List<double> pollutantValues = new List<double>();
        for (int a = 0; a < polluts; a++)
        {
          pollutantValues.Add(Convert.ToDouble(reader.ReadSingle()));
        }

        HotStartLink link = new HotStartLink(depth, flow, fillFraction);
        link.Polluts.AddRange(pollutantValues);

        Links.Add(link);

      }
    }

    /// <summary>
    /// The first argument is the project count and the second is the file count, even though the
    /// message words them the other way round.
    /// </summary>
    private void ValidateHeader(int hoststartNumber, int projectNumber, string objectType)
    {
      if (hoststartNumber != projectNumber)
      {
        throw new InvalidOperationException(string
        .Format("The hotstart has {0} {1} and the project has {2}", hoststartNumber, objectType, projectNumber));
      }
    }
    /// <summary>
    /// returns the Conversion type to be used in the hotstart reader and writer
    /// </summary>
    /// <returns>the conversion value to be used depending on the CFS CMS</returns>
    private double GetConversion()
    {
      // These are flow units per cubic foot per second. For example, 1 cfs is 28.3168 LPS, so a
      // stored 2.0 reads back as 56.63 LPS.
      switch (Project.Options.FlowUnit)
      {
        case Options.FlowUnitType.CFS:
          return 1;
        case Options.FlowUnitType.GPM:
          return 448.831;
        case Options.FlowUnitType.MGD:
          return 0.64632;
        case Options.FlowUnitType.CMS:
          return 0.02832;
        case Options.FlowUnitType.LPS:
          return 28.3168;
        case Options.FlowUnitType.MLD:
          return 2.4466;
        default:
          throw new Exception(ProjectResources.NoFlowUnitfound_Hotstart);
      }
    }
  }




  internal class HotStartStorage : HotStartNode
  {
    public HotStartStorage(double depth, double flow, double hrt)
      : base(depth, flow)
    {
      HydraulicResidenceTime = hrt;
    }

    public double HydraulicResidenceTime { get; set; }
  }
}
