using System.ComponentModel.DataAnnotations;

namespace FendaVia.Influx.Swmm.Configuration
{
    /// <summary>
    /// Used to get columns from an INP file. This could have been a ValueTuple, but the property names
    /// wouldn't have been ideal, and serialization of ValueTuple is non-standard.
    /// </summary>
    public sealed record InpColumnKey
    {
        public InpColumnKey(string sectionPrefix, string columnName)
        {
            Name = columnName;
            // The section prefix is used only for this lookup and is not stored.
            Index = InpFileMapper.GetColumnDetails(sectionPrefix, columnName).Index;
        }

        public InpColumnKey(string name, int index)
        {
            Name = name;
            Index = index;
        }

        /// <summary>
        /// Name is left null, so record equality matches only unnamed keys with the same index.
        /// </summary>
        public InpColumnKey(int index)
        {
            Index = index;
        }

        public string Name { get; init; }
        public int             Index { get; init; }
    }
}
