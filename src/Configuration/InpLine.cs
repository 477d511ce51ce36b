/*
 * Holds one parsed data line as a map from column keys to token values and reads or overwrites a
 * token by key, position or column name. The InpColumnKey indexer uses the key's name when it is
 * non-blank and its position otherwise. ToString writes the values back in position order. The
 * setters only change existing columns; none of them adds one.
 */
namespace FendaVia.Influx.Swmm.Configuration;

public class InpLine(Dictionary<InpColumnKey, string> inpColumnValuePairs)
{
    /// <summary>
    /// Stores the caller's dictionary itself, so writes through the setters change that dictionary
    /// too.
    /// </summary>
    private readonly Dictionary<InpColumnKey, string> inpColumnKeyValuePairs = inpColumnValuePairs;

    public string this[InpColumnKey key]
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(key.Name))
            {
                return this[key.Name];
            }

            return this[key.Index];
        }
        set
        {
            if (!string.IsNullOrWhiteSpace(key.Name))
            {
                this[key.Name] = value;
                return;
            }
            
            this[key.Index] = value;
        }
    }
    
    public int ColumnCount => inpColumnKeyValuePairs.Keys.Count;

    public string this[int index]
    {
        get
        {
            // Throws KeyNotFoundException when no key has this position, and SingleOrDefault
            // throws if two keys share it.
            var key = inpColumnKeyValuePairs.Keys.SingleOrDefault(key => key.Index == index);
            if (key != null)
            {
                return inpColumnKeyValuePairs[key];
            }
            throw new KeyNotFoundException($"The key for index '{index}' was not found in the dictionary.");
        }
        set
        {
            var key = inpColumnKeyValuePairs.Keys.SingleOrDefault(key => key.Index == index);
            if (key != null)
            {
                inpColumnKeyValuePairs[key] = value;
                return;
            }
            throw new KeyNotFoundException($"The key for index '{index}' was not found in the dictionary.");
        }
    } 
    
    public string this[string columnName]
    {
        get
        {
            // Name matching is exact and case-sensitive.
            var key = inpColumnKeyValuePairs.Keys.SingleOrDefault(key => key.Name == columnName);
            if (key != null)
            {
                return inpColumnKeyValuePairs[key];
            }
            throw new KeyNotFoundException($"The key for column name '{columnName}' was not found in the dictionary.");
        }
        set
        {
            var key = inpColumnKeyValuePairs.Keys.SingleOrDefault(key => key.Name == columnName);
            if (key != null)
            {
                inpColumnKeyValuePairs[key] = value;
                return;
            }
            throw new KeyNotFoundException($"The key for column name '{columnName}' was not found in the dictionary.");
        }
    }
    
    public bool HasColumn(string columnName)
    {
        return inpColumnKeyValuePairs.Keys.Any(key => key.Name == columnName);
    }
    
    public InpColumnKey[] GetColumns()
    {
        return inpColumnKeyValuePairs.Keys.ToArray();
    }

    /// <summary>
    /// Joins the values with single spaces in position order, so a parsed line keeps its tokens but
    /// not its original tabs or spacing.
    /// </summary>
    public override string ToString()
    {
        // Order values by index and join
        return string.Join(' ',
            inpColumnKeyValuePairs.OrderBy(kvp => kvp.Key.Index).Select(kvp => kvp.Value));
    }
}
