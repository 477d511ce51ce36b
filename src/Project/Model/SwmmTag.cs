/*
 * Holds one tag line: element type, element name and tag text. Is2D and IsConnect2D test the tag
 * prefix case-insensitively, and ToString writes the three fields back tab-separated.
 */
namespace FendaVia.Influx.Swmm.Project.Model;

public class SwmmTag
{
    public SwmmTag()
    {
    }

    public SwmmTag(ProjectLine line)
        : this()
    {
        this.Type = SwmmElementTypeParser.ParseElementType(line.Name);
        // The line needs at least two properties, or the indexing throws.
        this.Name = line.Properties[0];
        this.Tag = line.Properties[1];
    }

    #region Parameters

    public SwmmElementType Type { get; set; }

    public string Name { get; set; }

    public string Tag { get; set; }

    public bool Is2D => this.Tag.StartsWith("2d", StringComparison.InvariantCultureIgnoreCase);

    public bool IsConnect2D => this.Tag.StartsWith("connect2d", StringComparison.InvariantCultureIgnoreCase);
    #endregion
    #region ToString
    public override string ToString()
    {
        return SwmmParser.FormatParameters(this.Type.ToString(), this.Name, this.Tag);
    }
    #endregion
}
