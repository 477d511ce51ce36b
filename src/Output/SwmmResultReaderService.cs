namespace FendaVia.Influx.Swmm.Output
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using FendaVia.Em2s;

  /// <summary>
  /// Reads one simulator binary output file into per-element results. Not reentrant: header counts
  /// and readers are held in fields and replaced on each Read.
  /// </summary>
  public class SwmmResultReaderService
  {
    private const string OutFileExtension = ".out";

    private SubcatchmentOutputReader subcatchmentReader;
    private NodeOutputReader nodeReader;
    private LinkOutputReader linkReader;
    private int systemResultNumber;
    private int magicNumber;

    /// <summary>
    /// Sections must be read strictly in file order (headers, step blocks, footers), since nothing
    /// seeks by offset.
    /// </summary>
    public SwmmRunResultElements Read(SwmmReadResultQuery query)
    {
      var outputPath = FindOutputFile(query.RunDirectory);
      var results = new SwmmRunResultElements();

      using (var inputStream = File.Open(outputPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
      using (var reader = new BinaryReader(inputStream))
      {
        // Headers
        ReadHeaders(reader);

        // Output
        var resultByStepSize = subcatchmentReader.ResultSectionSize + linkReader.ResultSectionSize + nodeReader.ResultSectionSize;
        // Example: 3 system values take 12 bytes per step on top of the element sections.
        var systemResultSize = systemResultNumber * 4; // system results are always on 4 bytes
        var stepResultsBytes = resultByStepSize + systemResultSize;
        // Stops before the trailing footer block. A step is read only while a full step plus at
        // least one more byte remains, so the footer is never parsed as a step.
        while (reader.BaseStream.Position + stepResultsBytes < reader.BaseStream.Length)
        {
          ReadStepResults(reader);
        }

        // Footers
        ReadFooters(reader);
      }

      // Check readings
      subcatchmentReader.Results.ForEach(e => e.CheckIntegrity(query.StartTime, query.EndTime));
      results.AddRange(subcatchmentReader.Results);
      // When routing is ignored, node and link results are still parsed to keep the stream
      // aligned, but they are neither checked nor returned.
      if (!query.IgnoreHydraulicRouting)
      {
        nodeReader.Results.ForEach(e => e.CheckIntegrity(query.StartTime, query.EndTime));
        results.AddRange(nodeReader.Results);
        linkReader.Results.ForEach(e => e.CheckIntegrity(query.StartTime, query.EndTime));
        results.AddRange(linkReader.Results);
      }

      return results;
    }

    private string FindOutputFile(string runDirectory)
    {
      // If several .out files exist, the first one returned by the file system is used.
      var outputFiles = Directory.GetFiles(runDirectory, "*" + OutFileExtension);
      if (outputFiles.Length == 0)
      {
        throw new FileNotFoundException(SwmmResources.OutputFileNotFound.FormatCurrentCulture(runDirectory));
      }

      return outputFiles[0];
    }

    /// <summary>
    /// The four section offsets are skipped because the stream is already positioned by sequential
    /// reading.
    /// </summary>
    private void ReadFooters(BinaryReader reader)
    {
      // Read the start position of the various sections in the output file
      reader.ReadInt32(); // Elements results Start Pos
      reader.ReadInt32(); // Links           Start Pos
      reader.ReadInt32(); // Nodes           Start Pos
      reader.ReadInt32(); // Constituents    Start Pos

      var errorCode = reader.ReadInt32();
      // Only positive codes abort the read. Zero and negative values pass.
      if (errorCode > 0) // is different from 0 despite documentation
      {
        throw new NotSupportedException(SwmmResources.SwmmExitedWithErrorCode.FormatCurrentCulture(errorCode));
      }

      var closingMagicNumber = reader.ReadInt32();
      // The closing number must equal the opening one. A mismatch means a truncated or misaligned
      // file.
      if (magicNumber != closingMagicNumber)
      {
        throw new NotSupportedException(SwmmResources.InvalidMagicNumber);
      }
    }

    private void ReadHeaders(BinaryReader reader)
    {
      // Read header section of the file

      // Read data from fixed part of the header
      magicNumber = reader.ReadInt32();
      reader.ReadInt32(); // Version number
      reader.ReadInt32(); // Flow units
      var subcatchmentNumber = reader.ReadInt32();
      var nodeNumber = reader.ReadInt32();
      var linkNumber = reader.ReadInt32();
      var pollutantNumber = reader.ReadInt32();

      // Readers must be created and initialized in subcatchment, node, link order to match the
      // header layout.
      subcatchmentReader = new SubcatchmentOutputReader(pollutantNumber, subcatchmentNumber);
      nodeReader = new NodeOutputReader(pollutantNumber, nodeNumber);
      linkReader = new LinkOutputReader(pollutantNumber, linkNumber);
      subcatchmentReader.InitializeResults(reader);
      nodeReader.InitializeResults(reader);
      linkReader.InitializeResults(reader);

      // Each result gets one pollutant entry per name, in file order, so pollutant indexes line up
      // with the per-step values.
      var pollutNames = ReadSwmmIdentifiers(reader, pollutantNumber).ToArray();
      for (var pollut = 0; pollut < pollutNames.Length; pollut++)
      {
        var pollutantName = pollutNames[pollut];
        subcatchmentReader.Results.ForEach(result => result.Pollutants.Add(new ResultPollutant(pollutantName)));
        nodeReader.Results.ForEach(result => result.Pollutants.Add(new ResultPollutant(pollutantName)));
        linkReader.Results.ForEach(result => result.Pollutants.Add(new ResultPollutant(pollutantName)));
      }

      for (var i = 0; i < pollutantNumber; i++)
      {
        reader.ReadInt32(); // Pollutant unit index
      }

      // The expected constants 1, 3 and 5 act as alignment checks between header blocks. Any other
      // value throws.
      CheckIntegrity(reader, 1);

      // Subcatchment Ids
      reader.ReadInt32(); // Subcatchment length
      for (int subcatchIndex = 0; subcatchIndex < subcatchmentNumber; subcatchIndex++)
      {
        reader.ReadSingle();
      }

      CheckIntegrity(reader, 3);

      // Node Ids
      reader.ReadInt32(); // Node length
      reader.ReadInt32(); // ResultNodeType code
      reader.ReadInt32(); // Node subtype
      for (int nodeIndex = 0; nodeIndex < nodeNumber; nodeIndex++)
      {
        reader.ReadInt32(); // Node type
        reader.ReadSingle(); // Invert elevation
        reader.ReadSingle(); // Ground surface elevation
      }

      CheckIntegrity(reader, 5);

      // Link Ids
      reader.ReadInt32(); // Link length
      reader.ReadInt32(); // Downstream Node index
      reader.ReadInt32(); // Upstream Node index
      reader.ReadInt32(); // ResultLink type code
      reader.ReadInt32(); // ResultLink subtype
      for (int linkIndex = 0; linkIndex < linkNumber; linkIndex++)
      {
        // We prefer to not use the node indexes outputted from the .out file, because they link a block to the
        // index in the subcatchmentXmlBlock table of the inp file instead of the index in the nodeXmlBlock table.
        reader.ReadInt32(); // ResultLink type
        reader.ReadSingle(); // Baseline (init) offset
        reader.ReadSingle(); // ResultLink length
        reader.ReadSingle(); // Upstream offset
        reader.ReadSingle(); // Downstream offset
      }

      // These calls consume the reported-variable sections, which must come before the system
      // result count.
      subcatchmentReader.Initialize(reader);
      nodeReader.Initialize(reader);
      linkReader.Initialize(reader);
      systemResultNumber = reader.ReadInt32();

      // System results ids
      for (int systemIndex = 0; systemIndex < systemResultNumber; systemIndex++)
      {
        reader.ReadInt32(); // System unit index
      }

      // output means variables
      reader.ReadDouble(); // Reporting time step
      reader.ReadInt32(); // Simulation number of periods
    }

    private void ReadStepResults(BinaryReader reader)
    {
      // Step times are stored as OLE Automation dates. They are marked UTC and rounded to seconds
      // so they compare cleanly with the query window.
      var dateValue = DateTime.FromOADate(reader.ReadDouble());
      dateValue = DateTime.SpecifyKind(dateValue, DateTimeKind.Utc);
      dateValue = dateValue.RoundToSeconds();
      subcatchmentReader.ReadStepResult(reader, dateValue);
      nodeReader.ReadStepResult(reader, dateValue);
      linkReader.ReadStepResult(reader, dateValue);
      ReadSystemResults(reader);
    }

    private void ReadSystemResults(BinaryReader reader)
    {
      for (int index = 0; index < systemResultNumber; index++)
      {
        reader.ReadSingle();
      }
    }

    /// <summary>
    /// Lazy iterator: it reads from the stream only when enumerated, so it must be materialized
    /// before any further reads.
    /// </summary>
    private IEnumerable<string> ReadSwmmIdentifiers(BinaryReader reader, int elementsCount)
    {
      int index = 0;
      while (index < elementsCount)
      {
        var idLength = reader.ReadInt32();
        // Reads idLength characters, not bytes, using the reader's encoding.
        var chars = reader.ReadChars(idLength);
        yield return string.Concat(chars);
        index++;
      }
    }

    private void CheckIntegrity(BinaryReader reader, int expectedNumber)
    {
      var number = reader.ReadInt32();
      if (number != expectedNumber)
      {
        throw new NotSupportedException();
      }
    }
  }
}
