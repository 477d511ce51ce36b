/*
 * Holds the hot start header fields, each paired with its byte offset and size so a single value
 * can be found in the file. Every field is null until it is assigned.
 */
namespace FendaVia.Influx.Swmm.Execution.HotStart
{
    public class HotStartHeader
    {
        public BinaryFilePositionedElement<string> FileStamp { get; set; }

        public BinaryFilePositionedElement<int> CatchmentsNumber { get; set; }

        public BinaryFilePositionedElement<int> LandUse { get; set; }

        public BinaryFilePositionedElement<int> NodesNumber { get; set; }

        public BinaryFilePositionedElement<int> LinksNumber { get; set; }

        public BinaryFilePositionedElement<int> PollutantsNumber { get; set; }

        public BinaryFilePositionedElement<int> FlowUnit { get; set; }
    }
}
