/*
 * Common base for conduits and orifices. It holds the inlet and outlet node names read from
 * project lines, a vertex list that starts empty, and the tag each subclass supplies.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using System.Collections.Generic;

    public abstract class Link : SwmmNetworkObject
    {
        public Link()
        {
            this.Vertices = new List<Coordinates>();
        }

        public List<Coordinates> Vertices { get; internal set; }

        public string InletNodeName { get; internal set; }

        public string OutletNodeName { get; internal set; }

        protected Node InletNode { get; set; }

        protected Node OutletNode { get; set; }

        public abstract string TagName { get; }
    }
}
