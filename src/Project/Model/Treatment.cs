/*
 * Keeps a treatment line exactly as read and returns that same text from ToString, without parsing
 * its fields.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    public class Treatment : SwmmObject
    {
        public Treatment()
        {

        }

        public Treatment(ProjectLine line)
        {
            this.Content = line.OriginalContent;
        }

        public string Content { get; set; }

        public override string ToString()
        {
            return this.Content;
        }
    }
}
