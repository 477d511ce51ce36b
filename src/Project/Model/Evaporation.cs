namespace FendaVia.Influx.Swmm.Project.Model
{
    using System.Collections.Generic;

    public class Evaporation : SwmmObject
    {
        public Evaporation()
        {
            this.Values = new List<string>();
        }

        /// <summary>
        /// Keeps each line's original text, so the section goes back out unchanged.
        /// </summary>
        public Evaporation(IEnumerable<ProjectLine> lines)
            : this()
        {
            foreach (var line in lines)
            {
                this.Values.Add(line.OriginalContent);
            }
        }

        public List<string> Values { get; private set; }
    }
}
