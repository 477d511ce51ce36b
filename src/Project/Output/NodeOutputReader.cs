/*
 * Reads the node block of the binary results. Initialize takes the per-node value count, six
 * variable slots and one slot per pollutant, and AssignStepResult turns one period's values into
 * samples for a node.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Swmm.Project.Output
{
    [ExcludeFromCodeCoverage]
    class NodeOutputReader : OutputResultReader<NodeResult>
    {
        public NodeOutputReader(int pollutants, int nodes)
            : base(pollutants, nodes) { }
        public int DepthIndex { get; set; }
        public int HeadIndex { get; set; }
        public int VolumeIndex { get; set; }
        public int LateralFlowIndex { get; set; }
        public int InflowIndex { get; set; }
        public int OverflowIndex { get; set; }

        /// <summary>
        /// The six slots are read in file order: depth, head, volume, lateral flow, inflow,
        /// overflow. Reordering these reads would map every later value to the wrong variable.
        /// </summary>
        public override void Initialize(BinaryReader reader)
        {
            ResultsNumber = reader.ReadInt32();
            DepthIndex = reader.ReadInt32();
            HeadIndex = reader.ReadInt32();
            VolumeIndex = reader.ReadInt32();
            LateralFlowIndex = reader.ReadInt32();
            InflowIndex = reader.ReadInt32();
            OverflowIndex = reader.ReadInt32();

            for (var i = 0; i < QualityIndexes.Length; i++)
            {
                QualityIndexes[i] = reader.ReadInt32();
            }
        }

        /// <summary>
        /// Of the slots read, only depth, head and inflow are recorded, plus each pollutant by
        /// position.
        /// </summary>
        internal override void AssignStepResult(DateTime date, float[] results, NodeResult swmmResult)
        {
            swmmResult.Depth.Add(new SampleDouble(date, results[DepthIndex]));
            swmmResult.Head.Add(new SampleDouble(date, results[HeadIndex]));
            swmmResult.Inflow.Add(new SampleDouble(date, results[InflowIndex]));

            for (var i = 0; i < QualityIndexes.Length; i++)
            {
                var key = QualityIndexes[i];
                swmmResult.Pollutants[i].Samples.Add(new SampleDouble(date, results[key]));
            }
        }

    }
}
