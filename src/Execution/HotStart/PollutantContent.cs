/*
 * One named pollutant value for a node, stored with its offset in the file.
 */
namespace FendaVia.Influx.Swmm.Execution.HotStart
{
    public class PollutantContent
    {
        public string Name { get; set; }

        public BinaryFilePositionedElement<float> Value { get; set; }
    }
}
