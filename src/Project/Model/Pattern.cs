/*
 * Holds a time pattern: its name, one of four pattern types and a list of multipliers. The list
 * constructor reads the type from the first project line, then gathers the numeric fields of every
 * line in order. ToString writes everything back out as one tab-separated line.
 */
namespace FendaVia.Influx.Swmm.Project.Model;

using FendaVia.Em2s;

using System;
using System.Collections.Generic;
using System.Linq;

public class Pattern : BaseSerie
{
    #region Constructors

    public Pattern()
    {
        this.PatternData = new List<double>();
    }

    public Pattern(List<ProjectLine> lines)
        : this()
    {
        // The first line must carry its type keyword as Properties[0], or ParsePattern throws.
        // With no lines, Type stays HOURLY, the enum's zero value.
        var firstLine = lines.FirstOrDefault();
        if (firstLine != null)
        {
            this.NameId = firstLine.Name;
            this.Type = ParsePattern(firstLine.Properties[0]);
        }

        this.DataSize = GetDataSize(this.Type);

        // Lines after the first may hold values only. Example: "P1 MONTHLY 1.0 1.1" followed by
        // "P1 0.9" gives MONTHLY with data 1.0, 1.1, 0.9. A field that does not parse raises a
        // FormatException carrying FormatErrorOnDoubleParse.
        foreach (var patternprop in lines)
        {
            var i = 0;
            // Skips the first property when it is a type keyword.
            if (ParseIsPattern(patternprop.Properties[0]))
            {
                i = 1;
            }

            for (var j = i; j < patternprop.Properties.Count; j++)
            {
                this.PatternData.Add(SwmmParser.ParseDouble(patternprop.Properties[j], ProjectResources.FormatErrorOnDoubleParse));
            }
        }
    }
    #endregion

    public PatternType Type { get; set; }

    public override string TagName { get { return "PATTERNS"; } }

    public override string Name
    {
        get
        {
            return this.NameId;
        }

        set
        {
            this.NameId = value;
        }
    }

    public List<double> PatternData { get; private set; }

    private double DataSize { get; set; }

    #region ToString
    public override string ToString()
    {
        // A pattern read over several lines is written back as a single line of name, type and
        // values.
        return SwmmParser.FormatParameters(this.NameId, this.Type.ToString(), SwmmParser.FormatDoubleArray(this.PatternData.ToArray()));
    }
    #endregion
    /*Pattern Types for Environment Objects
HOURLY - adjustment factors for each hour starting at 12am and ending at 11pm.
DAILY - adjustment factors for each day starting on Sunday.
MONTHLY - adjustment factors for each month starting in January.*/
    internal static PatternType ParsePattern(string input)
    {
        // Matches case-insensitively through ToUpper; any other text throws NotSupportedException.
        switch (input.ToUpper())
        {
            case "HOURLY":
                return PatternType.HOURLY;

            case "DAILY":
                return PatternType.DAILY;

            case "MONTHLY":
                return PatternType.MONTHLY;

            case "WEEKEND":
                return PatternType.WEEKEND;

            default:
                throw new NotSupportedException(StringHelper.FormatInvariantCulture(ProjectResources.StorageTypeNotSupported, input));
        }
    }

    /// <summary>
    /// Gives the number of factors per type: 24 for hourly, 7 for daily, 12 for monthly, 24 for
    /// WEEKEND.
    /// </summary>
    internal static int GetDataSize(PatternType type)
    {
        switch (type)
        {
            case PatternType.HOURLY:
                return 24;

            case PatternType.DAILY:
                return 7;

            case PatternType.MONTHLY:
                return 12;
            case PatternType.WEEKEND:
                return 24;
            default:
                throw new NotSupportedException(StringHelper.FormatInvariantCulture(ProjectResources.StorageTypeNotSupported, type));
        }
    }

    /// <summary>
    /// Retourne vrai si l'objet est un pattern (Hourly, monthly daily...)
    /// </summary>
    internal static bool ParseIsPattern(string input)
    {
        // Accepts the same four keywords as ParsePattern but returns false instead of throwing, so
        // the constructor can test every line.
        switch (input.ToUpper())
        {
            case "HOURLY":
            case "DAILY":
            case "MONTHLY":
            case "WEEKEND":
                return true;
            default:
                return false;
        }
    }

    public enum PatternType
    {
        HOURLY,
        DAILY,
        MONTHLY,
        WEEKEND
    }
}
