/*
 * Reads a binary simulation results file in three phases. ReadHeaders consumes the counts, the
 * element and pollutant names and the layout blocks, and builds one reader per element kind. The
 * period loop reads one dated block per reporting step, and ReadFooters checks the trailing error
 * code and magic number. The element readers share the stream and are called in subcatchment,
 * node, link order to match the file.
 */
namespace FendaVia.Influx.Swmm.Project.Output
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;

    using FendaVia.Em2s;
    using FendaVia.Influx.Core;

    [ExcludeFromCodeCoverage]
    internal class OutputReader : IResultReader
    {
        private SubcatchmentOutputReader subcatchmentReader;

        private NodeOutputReader nodeReader;

        private LinkOutputReader linkReader;

        private DateTime reportStartDate;

        /// <summary>
        /// Number of system-wide values per period; they are read only to be skipped, but their
        /// count sets the size of each period.
        /// </summary>
        private int systemResultNumber;

        private int magicNumber;

        private int idStartPosition;

        private int inputStartPosition;

        private int outputStartPosition;

        private int periods;

        public OutputReader()
        {
        }

        public IResult[] Read(string filename, DateTime start, DateTime end)
        {
            // FileShare.ReadWrite lets the file be opened while another process still holds it
            // open for writing.
            using (var fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var reader = new BinaryReader(fs))
                {
                    this.ReadHeaders(reader);

                    // read periods
                    var extraResultBytes = this.systemResultNumber * 4;
                    // Example: 2 subcatchments × 8 values, 3 nodes × 6 and 1 link × 5 give 64 + 72
                    // + 20 bytes, plus 10 system values × 4 = 40, so 196; each period's 8-byte
                    // date is not counted.
                    var bytesPerPeriod = this.subcatchmentReader.ResultSectionSize + this.linkReader.ResultSectionSize + this.nodeReader.ResultSectionSize + extraResultBytes;
                    // Periods are read while more than one period's value bytes remain past the
                    // current position; whatever is left after the loop is read as the footer.
                    while (reader.BaseStream.Position + bytesPerPeriod < reader.BaseStream.Length)
                    {
                        this.ReadStepResults(reader);
                    }
                    
                    this.ReadFooters(reader);
                }
            }

            this.subcatchmentReader.Results.ForEach(e => e.CheckIntegrity(start, end));
            this.nodeReader.Results.ForEach(e => e.CheckIntegrity(start, end));
            this.linkReader.Results.ForEach(e => e.CheckIntegrity(start, end));

            // Results are returned subcatchments first, then nodes, then links, each only after
            // its range check against start and end.
            var result = new List<IResult>();
            result.AddRange(this.subcatchmentReader.Results);
            result.AddRange(this.nodeReader.Results);
            result.AddRange(this.linkReader.Results);

            return result.ToArray();
        }

        /// <summary>
        /// Reads the six trailing integers. Four positions and counts are stored, a positive error
        /// code throws with the code in the message, and the last value must equal the header's
        /// magic number.
        /// </summary>
        private void ReadFooters(BinaryReader reader)
        {
            this.idStartPosition = reader.ReadInt32();
            this.inputStartPosition = reader.ReadInt32();
            this.outputStartPosition = reader.ReadInt32();
            this.periods = reader.ReadInt32();
            var error = reader.ReadInt32();
            if (error > 0)
            {
                throw new NotSupportedException(StringHelper.FormatCurrentCulture(ProjectResources.SwmmExitedWithErrorCode, error));
            }

            var magicNumber = reader.ReadInt32();
            if (this.magicNumber != magicNumber)
            {
                throw new NotSupportedException(ProjectResources.InvalidMagicNumber);
            }
        }

        private void ReadHeaders(BinaryReader reader)
        {
            this.magicNumber = reader.ReadInt32(); // magic number
            reader.ReadInt32(); // version
            reader.ReadInt32();
            var subcatchmentsNumber = reader.ReadInt32(); // subcatchments
            var nodesNumber = reader.ReadInt32(); // nodes
            var linksNumber = reader.ReadInt32(); // links
            var pollutants = reader.ReadInt32(); // pollutants

            this.idStartPosition = (int)reader.BaseStream.Position;

            this.subcatchmentReader = new SubcatchmentOutputReader(pollutants, subcatchmentsNumber);
            this.nodeReader = new NodeOutputReader(pollutants, nodesNumber);
            this.linkReader = new LinkOutputReader(pollutants, linksNumber);

            // Element names follow the counts as length-prefixed strings in subcatchment, node,
            // link order, then the pollutant names; each reader consumes as many names as its
            // element count.
            this.subcatchmentReader.InitializeResults(reader);
            this.nodeReader.InitializeResults(reader);
            this.linkReader.InitializeResults(reader);

            // ToArray forces the lazy iterator to read every pollutant name now, before the stream
            // position is taken and later reads move the stream on.
            var pollutantNames = this.ReadSwmmIdentifiers(reader, pollutants).ToArray();
            // Every result of every kind gets one PollutantResult per pollutant, in file order,
            // which the element readers later address by index.
            foreach (var pollutantName in pollutantNames)
            {
                this.subcatchmentReader.Results.ForEach(result => result.Pollutants.Add(new PollutantResult(pollutantName)));
                this.nodeReader.Results.ForEach(result => result.Pollutants.Add(new PollutantResult(pollutantName)));
                this.linkReader.Results.ForEach(result => result.Pollutants.Add(new PollutantResult(pollutantName)));
            }

            this.idStartPosition = (int)reader.BaseStream.Position;
            
            for (var i = 0; i < pollutants; i++)
            {
                reader.ReadInt32();
            }
            
            // Each CheckIntegrity call requires the next integer to equal the given constant (1,
            // then 3, then 5); a mismatch throws NotSupportedException and stops reading.
            this.CheckIntegrity(reader, 1);
            
            reader.ReadInt32();
            for (var i = 0; i < subcatchmentsNumber; i++)
            {
                reader.ReadSingle();
            }

            this.CheckIntegrity(reader, 3);
            
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            for (var i = 0; i < nodesNumber; i++)
            {
                reader.ReadInt32();
                reader.ReadSingle();
                reader.ReadSingle();
            }

            this.CheckIntegrity(reader, 5);

            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            for (var i = 0; i < linksNumber; i++)
            {
                reader.ReadInt32();
                reader.ReadSingle();
                reader.ReadSingle();
                reader.ReadSingle();
                reader.ReadSingle();
            }

            // Each reader now reads its value count and variable slots; this must happen before
            // any period is read, since ResultsNumber sets how many floats each element reads.
            this.subcatchmentReader.Initialize(reader);
            this.nodeReader.Initialize(reader);
            this.linkReader.Initialize(reader);
            
            // read results report
            this.systemResultNumber = reader.ReadInt32();
            for (var i = 0; i < this.systemResultNumber; i++)
            {
                reader.ReadInt32();
            }

            var offset = reader.ReadDouble();
            this.reportStartDate = DateTime.FromOADate(offset);
            reader.ReadInt32();
        }

        private void ReadStepResults(BinaryReader reader)
        {
            // Each period starts with an OLE Automation date double; it is marked UTC and passed
            // through DateTimeHelper.RoundToSeconds, then shared by all element readers for this
            // step.
            var currentDate = DateTime.FromOADate(reader.ReadDouble());
            currentDate = DateTime.SpecifyKind(currentDate, DateTimeKind.Utc);
            currentDate = DateTimeHelper.RoundToSeconds(currentDate);

            this.subcatchmentReader.ReadStepResult(reader, currentDate);
            this.nodeReader.ReadStepResult(reader, currentDate);
            this.linkReader.ReadStepResult(reader, currentDate);
            // System values are read and discarded so that the stream ends up at the next period's
            // date.
            this.ReadSystemResults(reader);
        }

        private void ReadSystemResults(BinaryReader reader)
        {
            for (var i = 0; i < this.systemResultNumber; i++)
            {
                reader.ReadSingle();
            }
        }

        private IEnumerable<string> ReadSwmmIdentifiers(BinaryReader reader, int elementsCount)
        {
            for (var i = 0; i < elementsCount; i++)
            {
                var numberOfChars = reader.ReadInt32();
                var chars = reader.ReadChars(numberOfChars);
                yield return string.Concat(chars);
            }
        }

        private void CheckIntegrity(BinaryReader reader, int expectedNumber)
        {
            var currentNumber = reader.ReadInt32();
            if (currentNumber != expectedNumber)
            {
                throw new NotSupportedException();
            }
        }
    }
}
