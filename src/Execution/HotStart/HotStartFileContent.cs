/*
 * Root of a parsed hot start file: a header plus per-node contents, both non-null on a new
 * instance.
 */
using System.Collections.Generic;

namespace FendaVia.Influx.Swmm.Execution.HotStart
{
    public class HotStartFileContent
    {
        public HotStartHeader Header { get; set; } = new HotStartHeader();

        public List<NodeContent> Nodes { get; set; } = new List<NodeContent>();
    }
}
