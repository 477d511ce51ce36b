/*
 * Reads per-element result records from a binary stream. A derived reader's Initialize reads the
 * number of values per element and where the wanted values sit in each record. InitializeResults
 * then creates one result object per element from length-prefixed names. Each ReadStepResult call
 * consumes one time step's floats for every element in array order and passes them to
 * AssignStepResult. Initialize must run before ReadStepResult, because ReadStepResult sizes its
 * buffers from ResultsNumber.
 */
namespace FendaVia.Influx.Swmm.Output
{
    internal abstract class OutputResultReader<TResult> where TResult : IResultElement
    {
        private protected OutputResultReader(int pollutants, int elements)
        {
            this.QualityIndexes = new int[pollutants];
            this.Results = new TResult[elements];
        }

        public TResult[] Results { get; private set; }

        public int ResultsNumber { get; internal set; }

        public int[] QualityIndexes { get; set; }

        /// <summary>
        /// Byte size of one time step block: for example, 10 elements with 8 values each take 10 *
        /// 8 * 4 = 320 bytes.
        /// </summary>
        public int ResultSectionSize => this.Results.Length * this.ResultsNumber * sizeof(float);

        public abstract void Initialize(BinaryReader reader);

        internal abstract void AssignStepResult(DateTime date, float[] results, TResult swmmResult);

        public void InitializeResults(BinaryReader reader)
        {
            for (int i = 0; i < this.Results.Length; i++)
            {
                int idLength = reader.ReadInt32();
                char[] chars = reader.ReadChars(idLength);
                // TResult needs a public constructor that takes a single string; otherwise
                // Activator throws here.
                this.Results[i] = (TResult)Activator.CreateInstance(typeof(TResult), new string(chars));
            }
        }

        public void ReadStepResult(BinaryReader reader, DateTime date)
        {
            foreach (var element in this.Results)
            {
                // Reading exactly ResultsNumber floats per element keeps the stream aligned with
                // the next element's record.
                float[] results = new float[ResultsNumber];
                for (int i = 0; i < this.ResultsNumber; i++)
                {
                    results[i] = reader.ReadSingle();
                }
                AssignStepResult(date, results, element);
            }
        }
    }
}
