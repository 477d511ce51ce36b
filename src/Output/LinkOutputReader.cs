/*
 * Turns a link's per-step float array into dated time series: Initialize reads the column
 * positions once from a binary stream, and each AssignStepResult call uses them to append flow,
 * velocity, volume, capacity and pollutant samples to a ResultLink. Initialize must run first,
 * because the positions stay zero until it reads them.
 */
using System;

namespace FendaVia.Influx.Swmm.Output
{
    internal class LinkOutputReader : OutputResultReader<ResultLink>
    {
        public LinkOutputReader(int pollutants, int links) : base(pollutants, links) { }

        #region LINKS        

        #region Reader

        public int DepthIndex { get; set; }
        public int FlowIndex { get; set; }
        public int VelocityIndex { get; set; }
        public int VolumeIndex { get; set; }
        public int CapacityIndex { get; set; }

        #endregion

        #region Writer

        public override void Initialize(System.IO.BinaryReader reader)
        {
            ResultsNumber = reader.ReadInt32();
            // The stream must hold the count, then flow before depth, velocity, volume and
            // capacity, then one integer per quality slot; any other layout shifts every later
            // position.
            FlowIndex = reader.ReadInt32();
            DepthIndex = reader.ReadInt32();
            VelocityIndex = reader.ReadInt32();
            VolumeIndex = reader.ReadInt32();
            CapacityIndex = reader.ReadInt32();

            for (int i = 0; i < QualityIndexes.Length; i++)
            {
                QualityIndexes[i] = reader.ReadInt32();
            }
        }

        internal override void AssignStepResult(DateTime date, float[] results, ResultLink swmmResult)
        {
            swmmResult.Flows.Add(new ResultSample(date, results[FlowIndex]));
            swmmResult.Speeds.Add(new ResultSample(date, results[VelocityIndex]));
            swmmResult.Volumes.Add(new ResultSample(date, results[VolumeIndex]));
            swmmResult.Capacities.Add(new ResultSample(date, results[CapacityIndex]));

            // Pollutant i reads results[QualityIndexes[i]], so Pollutants needs at least
            // QualityIndexes.Length entries.
            for (int i = 0; i < QualityIndexes.Length; i++)
            {
                var qualityIndex = QualityIndexes[i];
                swmmResult.Pollutants[i].Samples.Add(new ResultSample(date, results[qualityIndex]));
            }
        }

        #endregion

        #endregion
    }
}
