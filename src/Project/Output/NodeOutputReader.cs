namespace FendaVia.Influx.Swmm.Project.Output
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;

    using FendaVia.Influx.Core;

    /// <summary>
    /// Maps node step values: index 0 inflow, 1 depth, 2 head, then pollutants by the quality
    /// indexes read from the file.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class NodeOutputReader : OutputResultReader<NodeResult>
    {
        public NodeOutputReader(int pollutants, int nodes)
            : base(pollutants, nodes)
        {
        }
        
        /// <summary>
        /// The value count comes first, then one index per pollutant, as laid out in the file.
        /// </summary>
        public override void Initialize(BinaryReader reader)
        {
            this.ResultsNumber = reader.ReadInt32();
            for (var i = 0; i < this.QualityIndexes.Length; i++)
            {
                this.QualityIndexes[i] = reader.ReadInt32();
            }
        }

        internal override void AssignStepResult(DateTime date, float[] results, NodeResult swmmResult)
        {
            swmmResult.Inflow.Add(new SampleDouble(date, results[0]));
            swmmResult.Depth.Add(new SampleDouble(date, results[1]));
            swmmResult.Head.Add(new SampleDouble(date, results[2]));

            for (var i = 0; i < this.QualityIndexes.Length; i++)
            {
                var resultIndex = this.QualityIndexes[i];
                swmmResult.Pollutants[i].Samples.Add(new SampleDouble(date, results[resultIndex]));
            }
        }
    }
}
