/*
 * Keeps a title line verbatim and picks out a projection when that line declares one.
 * GetQualityLink returns a fixed line that does not depend on the instance.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using FendaVia.Em2s;

    public class Title
    {
        private const string Quality = "QUALITY";

        private Title()
        {

        }

        internal Title(ProjectLine line)
        {
            if (line != null)
            {
                this.OriginalLine = line.OriginalContent;
                // The match is exact and case-sensitive, and the line then needs a second
                // property. A null line leaves both properties null.
                if (line.Properties[0] == "PROJECTION")
                {
                    this.Projection = line.Properties[1];
                }
            }
        }

        public string OriginalLine { get; private set; }

        public string Projection { get; set; }

        public string GetQualityLink()
        {
            return StringHelper.FormatInvariantCulture("{0}\t{1}", Quality, "Model.inp.qual");
        }
    }
}
