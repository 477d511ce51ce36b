/*
 * Holds a fixed table that names the whitespace-separated token positions in each section of an
 * input file. Each entry is keyed by the same string that the input file service looks for as a
 * section header prefix. GetColumnDetails looks a column up by name, GetColumnName looks it up by
 * position, and GetDefinedColumns hands a whole section's list to the line parser. Positions left
 * out of a list stay unnamed. Every lookup indexes the dictionary directly, so a section string
 * that is not a key throws KeyNotFoundException.
 */
namespace FendaVia.Influx.Swmm.Configuration;

internal static class InpFileMapper
{
    /// <summary>
    /// Describes one column of a section. Index is the zero-based token position after a line is
    /// split on whitespace. HasMultipleColumns marks a column that takes that token and every token
    /// after it as one space-joined value.
    /// </summary>
    internal class ColumnDetails
    {
        public ColumnDetails(string nameColumn, int index, bool multipleColumns)
        {
            Name = nameColumn;
            Index = index;
            HasMultipleColumns = multipleColumns;
        }
        public string Name { get; set; }     
        public int Index { get; set; }
        public bool HasMultipleColumns { get; set; }
    }
    /// <summary>
    /// The service searches for '[' + key case-insensitively as a prefix, so a short key such as
    /// "JUNC" finds any header starting with it. Indices may skip positions: CONDUITS names 0–3, 5
    /// and 6, leaving token 4 unnamed, and XSECTIONS names only 0 and 2. Only PROFILE's Link sets
    /// HasMultipleColumns, so "Prof1 C1 C2 C3" yields Link = "C1 C2 C3".
    /// </summary>
    private static readonly Dictionary<string, List<ColumnDetails>> SectionColumnDetails = new()
    {
        {
            "TIMESERIES",
            new List<ColumnDetails>
            {
                new ColumnDetails("Name", 0, false),
                new ColumnDetails("Date", 1, false),
                new ColumnDetails("Time", 2, false),
                new ColumnDetails("Value", 3, false),
            }
        },
        {
            "POLLUT",
            new List<ColumnDetails>
            {
                new ColumnDetails("Name", 0, false)
            }
        },
        {
            "SUBCATCHMENT",
            new List<ColumnDetails>
            {
                new ColumnDetails("Name", 0, false),
                new ColumnDetails("Rain Gage", 1, false),
            }
        },
        {
            "POLYGON",
            new List<ColumnDetails>
            {
                new ColumnDetails("Subcatchment", 0, false),
                new ColumnDetails("X-Coord", 1, false),
                new ColumnDetails("Y-Coord", 2, false),
            }
        },
        {
            "JUNC",
            new List<ColumnDetails>
            {
                new ColumnDetails("Name", 0, false),
                new ColumnDetails("Elevation", 1, false),
                new ColumnDetails("MaxDepth", 2, false),
            }
        },
        {
            "OUTFALL",
            new List<ColumnDetails>
            {
                new ColumnDetails("Name", 0, false),
                new ColumnDetails("Elevation", 1, false),
                new ColumnDetails("Type", 2, false),
                new ColumnDetails("Stage Data", 3, false),
            }
        },
        {
            "DIVIDER",
            new List<ColumnDetails>
            {
                new ColumnDetails("Name", 0, false),
                new ColumnDetails("Elevation", 1, false),
            }
        },
        {
            "STORAGE",
            new List<ColumnDetails>
            {
                new ColumnDetails("Name", 0, false),
                new ColumnDetails("Elevation", 1, false),
                new ColumnDetails("MaxDepth", 2, false),
            }
        },
        {
            "CONDUITS",
            new List<ColumnDetails>
            {
                new ColumnDetails("Name", 0, false),
                new ColumnDetails("From Node", 1, false),
                new ColumnDetails("To Node", 2, false),
                new ColumnDetails("Length", 3, false),
                new ColumnDetails("In Offset", 5, false),
                new ColumnDetails("Out Offset", 6, false),
            }
        },
        {
            "PUMPS",
            new List<ColumnDetails>
            {
                new ColumnDetails("Name", 0, false),
                new ColumnDetails("From Node", 1, false),
                new ColumnDetails("To Node", 2, false),
            }
        },
        {
            "WEIR",
            new List<ColumnDetails>
            {
                new ColumnDetails("Name", 0, false),
                new ColumnDetails("From Node", 1, false),
                new ColumnDetails("To Node", 2, false),
                new ColumnDetails("CrestHt", 4, false),
            }
        },
        {
            "ORIFICE",
            new List<ColumnDetails>
            {
                new ColumnDetails("Name", 0, false),
                new ColumnDetails("From Node", 1, false),
                new ColumnDetails("To Node", 2, false),
                new ColumnDetails("Offset", 4, false),
            }
        },
        {
            "OUTLET",
            new List<ColumnDetails>
            {
                new ColumnDetails("Name", 0, false),
                new ColumnDetails("From Node", 1, false),
                new ColumnDetails("To Node", 2, false),
                new ColumnDetails("Offset", 3, false),
            }
        },
        {
            "XSECTIONS",
            new List<ColumnDetails>()
            {
                new ColumnDetails("Link", 0, false),
                new ColumnDetails("Geom1", 2, false),
            }
        },
        {
            "COORDINATE",
            new List<ColumnDetails>
            {
                new ColumnDetails("Node", 0, false),
                new ColumnDetails("X-Coord", 1, false),
                new ColumnDetails("Y-Coord", 2, false),
            }
        },
        {
            "PROFILE",
            new List<ColumnDetails>
            {
                new ColumnDetails("Node", 0, false),
                new ColumnDetails("Link", 1, true),
            }
        },
        {
            "INFLOW",
            new List<ColumnDetails>()
            {
                new ColumnDetails("Node", 0, false),
                new ColumnDetails("Consistuent", 1, false),
                new ColumnDetails("Time Series", 2, false),
                new ColumnDetails("Type", 3, false),
                new ColumnDetails("MFactor", 4, false),
                new ColumnDetails("SFactor", 5, false),
                new ColumnDetails("Baseline", 6, false),
                new ColumnDetails("Pattern", 7, false)
            }
        },
        {
            "OPTION",
            new List<ColumnDetails>()
            {
                new ColumnDetails("Name", 0, false),
                new ColumnDetails("Value", 1, false),
            }
        },
        {
            "SNOWPACK",
            new List<ColumnDetails>()
            {
                new ColumnDetails("Name", 0, false)
            }
        },
        {
            "GROUNDWATER",
            new List<ColumnDetails>()
            {
                new ColumnDetails("Subcatchment", 0, false),
            }
        }
    };

    /// <summary>
    /// Name matching is exact and case-sensitive, and an unknown column gives null. SingleOrDefault
    /// would throw if a section listed the same name twice.
    /// </summary>
    public static ColumnDetails GetColumnDetails(string sectionName, string columnName)
    {
       return SectionColumnDetails[sectionName]
           .SingleOrDefault(columnDetails => columnDetails.Name == columnName);
    }

    /// <summary>
    /// Returns a new array in table order, but its elements are the shared ColumnDetails objects of
    /// the table.
    /// </summary>
    public static ColumnDetails[] GetDefinedColumns(string sectionName)
    {
        return SectionColumnDetails[sectionName].ToArray();
    }

    /// <summary>
    /// Looks the column up by position. A position the table leaves out, such as CONDUITS index 4,
    /// gives an empty string rather than null.
    /// </summary>
    public static string GetColumnName(string sectionName, int columnIndex)
    {
        var result = SectionColumnDetails[sectionName]
            .SingleOrDefault(columnDetails => columnDetails.Index == columnIndex);

        if (result == null)
        {
            return string.Empty;
        }
        
        return result.Name;
    }
}
