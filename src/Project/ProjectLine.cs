/*
 * Splits one text line into tokens on spaces and tabs, optionally taking the first token as Name
 * and keeping the rest as Properties, alongside the raw text.
 */
namespace FendaVia.Influx.Swmm.Project;

public class ProjectLine
{
    private static readonly char[] separators = [' ', '\t'];

    public ProjectLine(string line)
        : this(line, true)
    {
    }

    public ProjectLine(string line, bool useName)
    {
        OriginalContent = line;
        // RemoveEmptyEntries collapses runs of separators, so "a  b" gives two tokens.
        var tokens = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        Properties = [];
        // A blank or whitespace-only line leaves Name null and Properties empty.
        if (tokens.Length > 0)
        {
            var startProp = useName ? 1 : 0;
            if (useName)
            {
                Name = tokens[0];
            }

            foreach(var p in tokens.Skip(startProp))
            {
                Properties.Add(p);
            }

        }
        
    }

    public string Name { get; set; }

    public List<string> Properties { get; set; }

    public string OriginalContent { get; private set; }
}
