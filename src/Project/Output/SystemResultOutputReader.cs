/*
 * A results reader for zero elements whose Initialize and AssignStepResult both throw
 * NotSupportedException. Its ResultSectionSize is always 0 because it has no results.
 */
namespace FendaVia.Influx.Swmm.Project.Output
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;

    [ExcludeFromCodeCoverage]
    internal class SystemResultOutputReader : OutputResultReader<NodeResult>
    {
        public SystemResultOutputReader(int pollutants)
            : base(pollutants, 0)
        {
        }

        public override void Initialize(BinaryReader reader)
        {
            throw new NotSupportedException();
        }

        internal override void AssignStepResult(DateTime date, float[] results, NodeResult swmmResult)
        {
            throw new NotSupportedException();
        }
    }
}
