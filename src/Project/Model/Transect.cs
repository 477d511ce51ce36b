/*
 * Groups the lines of one transect verbatim and takes its name from the X1 line, so the lines can
 * be written back unchanged.
 */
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
        /// Stores lines verbatim; only the name is read, from the X1 line.
        /// </summary>
        public Transect(IEnumerable<ProjectLine> lines)
            : this()
        {
            foreach (var line in lines)
            {
                // The match is case-insensitive. If several X1 lines appear, the last one sets the
                // name.
                if (string.Equals(line.Name, "X1", StringComparison.OrdinalIgnoreCase))
                {
                    this.NameId = line.Properties[0];
                }

                this.Values.Add(line.OriginalContent);
            }
        }

        public List<string> Values { get; private set; }

        public string[] GetTransectAsStringArray()
        {
            // ToArray copies the list, so changes to the returned array do not affect Values.
            return this.Values.ToArray();
        }
    }
}
