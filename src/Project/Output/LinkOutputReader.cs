/*
 * Reads the link block of the binary results. Initialize takes the per-link value count and the
 * slot of each variable, and AssignStepResult copies one link's values for a period into its time
 * series. The slots are read in the file's order, flow before depth, not in property order.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Swmm.Project.Output
{
    [ExcludeFromCodeCoverage]
    class LinkOutputReader : OutputResultReader<LinkResult>
    {
        public LinkOutputReader(int pollutants, int links)
            : base(pollutants, links) { }
        public int DepthIndex { get; set; }
        public int FlowIndex { get; set; }
        public int VelocityIndex { get; set; }
        public int VolumeIndex { get; set; }
        public int CapacityIndex { get; set; }
        
        public override void Initialize(BinaryReader reader)
        {
            ResultsNumber = reader.ReadInt32();
            FlowIndex = reader.ReadInt32();
            DepthIndex = reader.ReadInt32();
            VelocityIndex = reader.ReadInt32();
            VolumeIndex = reader.ReadInt32();
            CapacityIndex = reader.ReadInt32();

            for (var i = 0; i < QualityIndexes.Length; i++)
            {
                QualityIndexes[i] = reader.ReadInt32();
            }
        }

        /// <summary>
        /// Only depth, capacity, flow and the pollutant values are stored. Pollutant i goes to
        /// Pollutants[i], which relies on the pollutant list having been filled in the same order
        /// as QualityIndexes.
        /// </summary>
        internal override void AssignStepResult(DateTime date, float[] results, LinkResult swmmResult)
        {
            swmmResult.Depth.Add(new SampleDouble(date, results[DepthIndex]));
            swmmResult.Capacity.Add(new SampleDouble(date, results[CapacityIndex]));
            swmmResult.Flow.Add(new SampleDouble(date, results[FlowIndex]));

            for (var i = 0; i < QualityIndexes.Length; i++)
            {
                var key = QualityIndexes[i];
                swmmResult.Pollutants[i].Samples.Add(new SampleDouble(date, results[key]));
            }
        }
    }
}
