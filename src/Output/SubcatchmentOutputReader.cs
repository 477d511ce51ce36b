/*
 * Maps subcatchment result records onto ResultSubcatchment objects. Initialize reads the number of
 * values per step, then the position of each variable within a step record. AssignStepResult uses
 * those positions to pick runoff, rainfall and one washoff value per pollutant out of each step's
 * floats. The other positions are read and kept but not used to fill results.
 */
namespace FendaVia.Influx.Swmm.Output
{
    internal class SubcatchmentOutputReader : OutputResultReader<ResultSubcatchment>
    {
        public SubcatchmentOutputReader(int pollutants, int subcatchments) : base(pollutants, subcatchments)
        {
            this.WashoffIndexes = new int[pollutants];
        }

        public int RainfallIndex { get; set; }

        public int SnowDepthIndex { get; set; }

        public int EvaporationIndex { get; set; }

        public int InfiltrationIndex { get; set; }

        public int RunoffIndex { get; set; }

        public int GroundWaterFlowIndex { get; set; }

        public int GroundWaterElevationIndex { get; set; }

        public int SoilMoistureIndex { get; set; }

        public int[] WashoffIndexes { get; set; }

        public override void Initialize(BinaryReader reader)
        {
            // This read order defines the binary layout: the count, then eight scalar positions,
            // then one position for each pollutant.
            this.ResultsNumber = reader.ReadInt32();
            this.RainfallIndex = reader.ReadInt32();
            this.SnowDepthIndex = reader.ReadInt32();
            this.EvaporationIndex = reader.ReadInt32();
            this.InfiltrationIndex = reader.ReadInt32();
            this.RunoffIndex = reader.ReadInt32();
            this.GroundWaterFlowIndex = reader.ReadInt32();
            this.GroundWaterElevationIndex = reader.ReadInt32();
            this.SoilMoistureIndex = reader.ReadInt32();
            for (int i = 0; i < this.WashoffIndexes.Length; i++)
            {
                this.WashoffIndexes[i] = reader.ReadInt32();
            }
        }

        internal override void AssignStepResult(DateTime date, float[] results, ResultSubcatchment swmmResult)
        {
            swmmResult.RunoffFlow.Add(new ResultSample(date, results[this.RunoffIndex]));
            swmmResult.RainfallRate.Add(new ResultSample(date, results[this.RainfallIndex]));
            // Every position read in Initialize must be below ResultsNumber, or indexing the
            // results array throws.
            for (int i = 0; i < WashoffIndexes.Length; i++)
            {
                var index = WashoffIndexes[i];
                // The result's Pollutants list must already hold at least as many entries as
                // WashoffIndexes, in the same order; the ResultSubcatchment constructor leaves
                // that list empty.
                swmmResult.Pollutants[i].Samples.Add(new ResultSample(date, results[index]));
            }
        }
    }
}
