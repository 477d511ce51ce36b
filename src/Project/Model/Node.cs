namespace FendaVia.Influx.Swmm.Project.Model
{
    /// <summary>
    /// Base for nodes: the invert, depths and ponded area shared by every node section, and the
    /// coordinates read from [COORDINATES].
    /// </summary>
    public abstract class Node : SwmmNetworkObject
    {
        /// <summary>
        /// Section name the node is written under.
        /// </summary>
        public abstract string TagName { get; }

        /// <summary>
        /// Set from the [COORDINATES] line with the same name; null when there is none.
        /// </summary>
        public Coordinates Coordinates { get; set; }

        public double InvertElevation { get; internal set; }

        public double MaxDepth { get; internal set; }

        public double InitialDepth { get; internal set; }

        public double PondedArea { get; internal set; }

        /// <summary>
        /// Message for a line whose invert, depths or area cannot be read; it quotes the whole line.
        /// </summary>
        internal string GetDepthError(ProjectLine line)
        {
            return SwmmParser.InvariantFormat(ProjectResources.FormatErrorOnInvertMaxDepthInitDepth, this.TagName, this.NameId, line.OriginalContent);
        }
    }
}
