namespace FendaVia.Influx.Swmm.Project.Model
{
    using System.Collections.Generic;

    public class Transect : SwmmObject
    {
        public Transect()
        {
            this.Values = new List<string>();
        }

        /// <summary>
        /// Stores lines verbatim; nothing is parsed.
        /// </summary>
        public Transect(IEnumerable<ProjectLine> lines)
            : this()
        {
            foreach (var line in lines)
            {
                this.Values.Add(line.OriginalContent);
            }
        }

        public List<string> Values { get; private set; }

        public string[] GetTransectAsStringArray()
        {
            return this.Values.ToArray();
        }
    }
}
