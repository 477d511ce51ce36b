namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;

    /// <summary>
    /// A [FILES] line: USE or SAVE, the file type, then the quoted file name.
    /// </summary>
    public class File
    {
        public File()
        {
        }

        /// <summary>
        /// Reads a line parsed without a name. The file name is taken from between the quotes of
        /// the original text, so a name with spaces is kept whole.
        /// </summary>
        public File(ProjectLine line)
            : this()
        {
            if (!SwmmParser.TryParseKeyword(line.Properties[0], out UsageType usage))
            {
                throw new NotSupportedException(SwmmParser.InvariantFormat(ProjectResources.UnknownType, line.Properties[0], "FILES"));
            }

            if (!SwmmParser.TryParseKeyword(line.Properties[1], out FileType type))
            {
                throw new NotSupportedException(SwmmParser.InvariantFormat(ProjectResources.UnknownType, line.Properties[1], "FILES"));
            }

            this.Usage = usage;
            this.Type = type;
            var content = line.OriginalContent;
            var start = content.IndexOf('"');
            var end = content.LastIndexOf('"');
            this.Filename = start >= 0 && end > start ? content.Substring(start + 1, end - start - 1) : line.Properties[2];
        }

        public UsageType Usage { get; set; }

        public FileType Type { get; set; }

        public string Filename { get; set; }

        /// <summary>
        /// For example: SAVE HOTSTART "HOTSTART.HSF".
        /// </summary>
        public override string ToString()
        {
            return SwmmParser.FormatParameters(this.Usage, this.Type, "\"" + this.Filename + "\"");
        }

        public enum UsageType
        {
            USE,
            SAVE
        }

        public enum FileType
        {
            RAINFALL,
            RUNOFF,
            HOTSTART,
            RDII,
            INFLOWS,
            OUTFLOWS
        }
    }
}
