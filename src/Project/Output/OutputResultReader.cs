/*
 * Base for the per-kind readers of the binary results. It holds one result per element and the
 * per-pollutant value slots, creates the results from names, and reads each period's values.
 * ResultsNumber is zero until a subclass's Initialize sets it, so ResultSectionSize is also zero
 * before that.
 */
namespace FendaVia.Influx.Swmm.Project.Output
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;

    using FendaVia.Influx.Core;

    [ExcludeFromCodeCoverage]
    internal abstract class OutputResultReader<TResult>
        where TResult : IResult
    {
        public abstract void Initialize(BinaryReader reader);

        internal OutputResultReader(int pollutant, int elements)
        {
            this.QualityIndexes = new int[pollutant];
            this.Results = new TResult[elements];
        }

        public TResult[] Results { get; private set; }

        public int ResultsNumber { get;  internal set; }

        public int[] QualityIndexes { get; set; }

        public int ResultSectionSize
        {
            get
            {
                // Bytes per period for this kind: elements × values × 4-byte floats, e.g. 3 × 6 ×
                // 4 = 72.
                return this.Results.Length * this.ResultsNumber * 4;
            }
        }

        internal abstract void AssignStepResult(DateTime date, float[] results, TResult swmmResult);

        public void InitializeResults(BinaryReader reader)
        {
            for (var i = 0; i < this.Results.Length; i++)
            {
                var numberOfChars = reader.ReadInt32();
                var chars = reader.ReadChars(numberOfChars);
                // TResult needs a public constructor that takes the name string, or CreateInstance
                // throws.
                this.Results[i] = (TResult)Activator.CreateInstance(typeof(TResult), string.Concat(chars));
            }
        }

        public void ReadStepResult(BinaryReader reader, DateTime date)
        {
            foreach (var elementResult in this.Results)
            {
                // Values are read element by element in the order of Results, ResultsNumber floats
                // each.
                var results = new float[this.ResultsNumber];
                for (var i = 0; i < this.ResultsNumber; i++)
                {
                    results[i] = reader.ReadSingle();
                }

                this.AssignStepResult(date, results, elementResult);
            }
        }
    }
}
