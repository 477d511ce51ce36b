/*
 * Turns a node's per-step float array into dated samples on a ResultNode: Initialize reads the
 * column positions once from a binary stream, and each AssignStepResult call appends the depth,
 * stored-volume and pollutant values found at those positions.
 */
using System;

namespace FendaVia.Influx.Swmm.Output
{
    internal class NodeOutputReader : OutputResultReader<ResultNode>
    {
        public NodeOutputReader(int pollutants, int nodes) : base(pollutants, nodes) { }

        #region NODES        

        #region Reader

        public int DepthIndex { get; set; }
        public int HeadIndex { get; set; }
        public int VolumeIndex { get; set; }
        public int LateralFlowIndex { get; set; }
        public int InflowIndex { get; set; }
        public int OverflowIndex { get; set; }

        #endregion

        #region Writer

        public override void Initialize(System.IO.BinaryReader reader)
        {
            // Seven integers are read in this order, then one per entry of QualityIndexes; a
            // stream in any other order would shift every stored position.
            ResultsNumber = reader.ReadInt32();
            DepthIndex = reader.ReadInt32();
            HeadIndex = reader.ReadInt32();
            VolumeIndex = reader.ReadInt32();
            LateralFlowIndex = reader.ReadInt32();
            InflowIndex = reader.ReadInt32();
            OverflowIndex = reader.ReadInt32();

            for (int i = 0; i < QualityIndexes.Length; i++)
            {
                QualityIndexes[i] = reader.ReadInt32();
            }
        }

        internal override void AssignStepResult(DateTime date, float[] results, ResultNode swmmResult)
        {
            swmmResult.WaterDepth.Add(new ResultSample(date, results[DepthIndex]));
            swmmResult.StoredWaterVolume.Add(new ResultSample(date, results[VolumeIndex]));

            // Pollutant i reads results[QualityIndexes[i]], so with QualityIndexes {6, 7},
            // results[6] goes to pollutant 0; Pollutants needs at least QualityIndexes.Length
            // entries.
            for(int i = 0; i < QualityIndexes.Length; i++)
            {
                var qualityIndex = QualityIndexes[i];
                swmmResult.Pollutants[i].Samples.Add(new ResultSample(date, results[qualityIndex]));
            }
        }

        #endregion

        #endregion
    }
}
