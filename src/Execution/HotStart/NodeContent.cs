/*
 * One node's state read from a hot start file: its name, a storage flag, positioned depth, flow
 * and Hrt values, and a pollutant list that starts empty.
 */
using System.Collections.Generic;

namespace FendaVia.Influx.Swmm.Execution.HotStart
{
    public class NodeContent
    {
        public string Name { get; set; }

        public bool IsStorage { get; set; }

        public BinaryFilePositionedElement<double> Depth { get; set; }

        public BinaryFilePositionedElement<double> Flow { get; set; }

        public BinaryFilePositionedElement<float> Hrt { get; set; }

        public List<PollutantContent> Pollutants { get; set; } = new List<PollutantContent>();
    }
}
