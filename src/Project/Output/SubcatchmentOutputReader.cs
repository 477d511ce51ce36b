/*
 * Reads the subcatchment block of the binary results. Initialize takes the value count, eight
 * variable slots and one washoff slot per pollutant, and AssignStepResult records runoff, snow
 * depth and pollutant washoff for one period. Pollutant slots go to WashoffIndexes, not to the
 * base QualityIndexes, which this reader leaves at zero.
 */
namespace FendaVia.Influx.Swmm.Project.Output
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;

    using FendaVia.Influx.Core;

    [ExcludeFromCodeCoverage]
    internal class SubcatchmentOutputReader : OutputResultReader<SubcatchmentResult>
    {
        public SubcatchmentOutputReader(int pollutants, int subcatchments)
            : base(pollutants, subcatchments)
        {
            // Sized by pollutant count like the base QualityIndexes, so Initialize reads exactly
            // one slot per pollutant.
            this.WashoffIndexes = new int[pollutants];
        }

        public int RainfallIndex { get; set; }

        public int SnowDepthIndex { get; set; }

        public int EvaporationIndex { get; set; }

        public int InfiltrationIndex { get; set; }

        public int RunOffIndex { get; set; }

        public int GroundWaterFlowIndex { get; set; }

        public int GroundWaterElevationIndex { get; set; }

        public int SoilMoistureIndex { get; set; }

        public int[] WashoffIndexes { get; set; }

        public override void Initialize(BinaryReader reader)
        {
            this.ResultsNumber = reader.ReadInt32();
            this.RainfallIndex = reader.ReadInt32();
            this.SnowDepthIndex = reader.ReadInt32();
            this.EvaporationIndex = reader.ReadInt32();
            this.InfiltrationIndex = reader.ReadInt32();
            this.RunOffIndex = reader.ReadInt32();
            this.GroundWaterFlowIndex = reader.ReadInt32();
            this.GroundWaterElevationIndex = reader.ReadInt32();
            // The eight slots are read in this fixed order before the washoff slots; changing the
            // order would assign every later value to the wrong variable.
            this.SoilMoistureIndex = reader.ReadInt32();
            for (var i = 0; i < this.WashoffIndexes.Length; i++)
            {
                this.WashoffIndexes[i] = reader.ReadInt32();
            }
        }

        internal override void AssignStepResult(DateTime date, float[] results, SubcatchmentResult swmmResult)
        {
            swmmResult.RunOff.Add(new SampleDouble(date, results[this.RunOffIndex]));
            swmmResult.SnowDepth.Add(new SampleDouble(date, results[this.SnowDepthIndex]));
            for (var i = 0; i < this.WashoffIndexes.Length; i++)
            {
                var resultIndex = this.WashoffIndexes[i];
                // Pollutant i is taken from Pollutants[i], so the pollutant list must have been
                // filled in WashoffIndexes order.
                swmmResult.Pollutants[i].Samples.Add(new SampleDouble(date, results[resultIndex]));
            }
        }
    }
}
