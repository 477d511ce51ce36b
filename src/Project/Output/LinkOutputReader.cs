namespace FendaVia.Influx.Swmm.Project.Output
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;

    using FendaVia.Influx.Core;

    /// <summary>
    /// Maps link step values: index 0 is flow and index 1 depth, then pollutants by the quality
    /// indexes read from the file.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class LinkOutputReader : OutputResultReader<LinkResult>
    {
        public LinkOutputReader(int pollutants, int links)
            : base(pollutants, links)
        {
        }

        public override void Initialize(BinaryReader reader)
        {
            this.ResultsNumber = reader.ReadInt32();
            for (var i = 0; i < this.QualityIndexes.Length; i++)
            {
                this.QualityIndexes[i] = reader.ReadInt32();
            }
        }

        internal override void AssignStepResult(DateTime date, float[] results, LinkResult swmmResult)
        {
            swmmResult.Flow.Add(new SampleDouble(date, results[0]));
            swmmResult.Depth.Add(new SampleDouble(date, results[1]));

            for (var i = 0; i < this.QualityIndexes.Length; i++)
            {
                var resultIndex = this.QualityIndexes[i];
                // QualityIndexes[i] must pair with Pollutants[i], which relies on the pollutant
                // order set while reading headers.
                swmmResult.Pollutants[i].Samples.Add(new SampleDouble(date, results[resultIndex]));
            }
        }
    }
}
