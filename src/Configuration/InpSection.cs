/*
 * Holds one input-file section as a prefix, header and lines, and writes it back as text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace FendaVia.Influx.Swmm.Configuration;

internal record InpSection
{
    internal string SectionPrefix { get; init; }

    internal string Header { get; init; }

    internal List<InpLine> Content { get; init; }

    public override string ToString()
    {
        // Each line is joined with its own ToString after the header, so an empty Content still
        // yields the header plus one newline.
        return Header + Environment.NewLine + string.Join(Environment.NewLine, Content);
    }

    protected virtual bool PrintMembers(StringBuilder builder)
    {
        return false;
    }
}
