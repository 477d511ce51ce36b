/*
 * Keeps a whole input file as one string with normalized line endings and reads or edits it
 * section by section. A section runs from a '[' + prefix header to the next '[' or to the end of
 * the text. GetSection underlies every other operation: reads split its text into lines and
 * tokens, and edits build new section text and put it back with string.Replace.
 * AddOrUpdateColumnsToSection parses a section into InpLine objects named by InpFileMapper, merges
 * incoming lines by id columns, and passes the rendered lines to ReplaceSection. ReplaceSection
 * falls back to AddToSection when the section is absent. FileContent starts empty until Load or
 * SetContent is called.
 */
using System.Text;
using System.Linq;
using FendaVia.Influx.SwmmRunner.Runner;

namespace FendaVia.Influx.Swmm.Configuration;

public class InpFileService : IInpFileService
{
    private string FileContent { get; set; } = string.Empty;

    public void Load (byte[] fileBytes)
    {
        // Converts every line ending to Environment.NewLine, so the later splits on
        // Environment.NewLine also work for files written with other line endings.
        FileContent = Encoding.UTF8.GetString(fileBytes).ReplaceLineEndings();
    }

    public void SetContent(string content)
    {
        FileContent = content.ReplaceLineEndings();
    }

    public string GetContent()
    {
        return FileContent;
    }

    /// <summary>
    /// Skips the header line, drops ';' lines and blank lines, turns tabs into spaces, and splits
    /// on runs of spaces. It returns one value per remaining line. An undefined column throws
    /// ArgumentException. Each line must have at least Index + 1 tokens, or the indexing throws.
    /// </summary>
    public string[] GetValues(string sectionName, string columnName)
    {
        string[] section = GetSection(sectionName).Split(Environment.NewLine)
            .Skip(1)
            .ToArray();

        section = RemoveCommentedLines(section);
        section = RemoveEmptyLines(section);

        var columnDetails = InpFileMapper.GetColumnDetails(sectionName, columnName);

        if (columnDetails == null)
        {
            throw new ArgumentException($"Column {columnName} does not exist in the section {sectionName}");
        }
        if (columnDetails.HasMultipleColumns == false )
        {
            return section.SelectNonNull( line => string.Join(" ", line.Replace("\t", " ").Split(" ", StringSplitOptions.RemoveEmptyEntries)[columnDetails.Index])).ToArray();
        }
        else
        {
            // A multi-column value takes every token from Index onward and rejoins them with
            // single spaces; for example, "Prof1  C1\tC2" with Link at 1 gives "C1 C2".
            return section.SelectNonNull(line => string.Join(" ", line.Replace("\t", " ").Split(" ", StringSplitOptions.RemoveEmptyEntries).Skip(columnDetails.Index))).ToArray();
        }
    }

    public void ReplaceSection(string sectionPrefix, IEnumerable<string> lines)
    {
        var originalSection = GetSection(sectionPrefix);
        // An absent section is created at the end of the content instead, under a "[prefix]"
        // header built from the argument.
        if (string.IsNullOrWhiteSpace(originalSection))
        {
            AddToSection(sectionPrefix, lines);
            return;
        }

        var originalSectionLines = originalSection.Split(Environment.NewLine);

        List<string> newSectionLines = new();
        // Copies lines starting with ';' or '[' until the first other line, so the header and the
        // comments directly under it survive. A blank line ends the copy.
        for (var i = 0; i < originalSectionLines.Length; i++)
        {
            var originalSectionLine = originalSectionLines[i];
            if (originalSectionLine.StartsWith(";") || originalSectionLine.StartsWith("["))
            {
                newSectionLines.Add(originalSectionLine);
            }
            else
            {
                break;
            }
        }
        
        newSectionLines.AddRange(lines);
        // The section text runs up to the next '[', so it includes the blank lines before the next
        // header. This extra element makes the join end in two newlines, which keeps the next
        // header separated.
        newSectionLines.Add(Environment.NewLine);

        // string.Replace rewrites every occurrence of this exact section text in the content.
        FileContent = FileContent.Replace(originalSection, string.Join(Environment.NewLine, newSectionLines));
    }

    /// <summary>
    /// Appends after the section's existing data, or creates the section at the end. An empty
    /// sequence changes nothing.
    /// </summary>
    public void AddToSection(string sectionName, IEnumerable<string> lines)
    {
        if (!lines.Any())
        {
            return;
        }
        
        var existingContent = GetSection(sectionName);
        var sectionExists = !string.IsNullOrWhiteSpace(existingContent);
        
        if (!sectionExists)
        {
            existingContent = $"[{sectionName}]" + Environment.NewLine;
        }
        // RemoveEmptyEntries and TrimEntries drop blank lines and indentation from the existing
        // section before the new lines are appended.
        var updatedContent = existingContent.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        updatedContent.AddRange(lines);
        updatedContent.Add(Environment.NewLine);
        
        if (sectionExists)
        {
            FileContent = FileContent.Replace(existingContent, string.Join(Environment.NewLine, updatedContent));
        }
        else
        {
            FileContent = FileContent + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, updatedContent);
        }
    }

    /// <summary>
    /// A matched line keeps its other columns and takes only columnsToReplace from the incoming
    /// line; unmatched lines are added. The section is rewritten as untouched lines, then merged
    /// lines, then new ones, so an updated line moves below the unmatched ones. For example, with
    /// Name as id and Value replaced, "FLOW_UNITS LPS" turns "FLOW_UNITS CFS" into "FLOW_UNITS
    /// LPS".
    /// </summary>
    public void AddOrUpdateColumnsToSection(string sectionPrefix, IEnumerable<InpLine> lines, InpColumnKey[] idColumnKeys, InpColumnKey[] columnsToReplace)
    {
        if (!lines.Any())
        {
            return;
        }
        var inpSection = GetInpSection(sectionPrefix);

        var linesToAddToSection = new List<InpLine>();
        var linesToAdd = new List<InpLine>(); 
        
       var linesToUpdate = new List<(InpLine currentInpLine, InpLine updatedInpLine)>();
       foreach (var line in lines)
       {
           Dictionary<InpColumnKey, string> lineIdParts = idColumnKeys.ToDictionary(key => key, key => line[key]);
           // Each existing line must have every id column, or the indexer throws
           // KeyNotFoundException. SingleOrDefault throws if two existing lines share the id
           // values.
           var existingLine = inpSection.Content.SingleOrDefault(l => lineIdParts.All(idPart => l[idPart.Key] == idPart.Value));
           if (existingLine != null)
           {
               linesToUpdate.Add((existingLine, line));
               continue;
           }
           
           linesToAdd.Add(line);
       }
       
       // InpLine does not override Equals, so Except removes lines by reference. This works
       // because the matched lines are the same objects taken from inpSection.Content.
       var linesWithoutUpdatedLines = inpSection.Content.Except(linesToUpdate.Select(lineToUpdate => lineToUpdate.currentInpLine)).ToList();
       linesToAddToSection.AddRange(linesWithoutUpdatedLines);
       
       // The incoming line must contain every key in columnsToReplace, since each one is read from
       // it.
       foreach (var (currentInpLine, updatedInpLine) in linesToUpdate)
       {
           var columnKeysWithoutReplacedColumns= currentInpLine.GetColumns().Except(columnsToReplace).ToArray();
           var lineParts = new Dictionary<InpColumnKey, string>();
           foreach (var columnKey in columnKeysWithoutReplacedColumns)
           {
               lineParts.Add(columnKey, currentInpLine[columnKey]);
           }

           foreach (var columnToReplaceKey in columnsToReplace)
           {
               lineParts.Add(columnToReplaceKey, updatedInpLine[columnToReplaceKey]);
           }
           linesToAddToSection.Add(new InpLine(lineParts));
       }
       
       linesToAddToSection.AddRange(linesToAdd);
       
       ReplaceSection(sectionPrefix, linesToAddToSection.Select(c => c.ToString()));
    }

    public void WriteContentToFile(string filePath)
    {
        using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
        using var sw = new StreamWriter(fileStream);

        sw.Write(FileContent);
    }

    public InpLine[] GetLines(string sectionPrefix)
    {
        string[] section = GetSection(sectionPrefix).Split(Environment.NewLine)
            .Skip(1)
            .ToArray();
        
        section = RemoveEmptyLines(section);
        section = RemoveCommentedLines(section);

        return GetLinesFromContent(section, sectionPrefix);
    }

    /// <summary>
    /// Positions the mapper names get name-and-index keys, and other positions get index-only keys.
    /// For example, the CONDUITS line "C1 J1 J2 400 0.01 0 0" gets named keys for tokens 0–3, 5 and
    /// 6, and an index-only key for token 4.
    /// </summary>
    private InpLine[] GetLinesFromContent(string[] contentLines, string sectionPrefix)
    {
        var result = new List<InpLine>();

        foreach (var contentLine in contentLines)
        {
            var inpColumnKeyValuePairs = new Dictionary<InpColumnKey, string>();
            var row = contentLine.Replace("\t", " ").Split(" ", StringSplitOptions.RemoveEmptyEntries);
            
            var definedColumns =  InpFileMapper.GetDefinedColumns(sectionPrefix);

            for (var i = 0; i < row.Length; i++)
            {
                var definedColumn = definedColumns.SingleOrDefault(x => x.Index == i);
                if (definedColumn != null)
                {
                    // Takes the rest of the line as one value and ends the loop, so no later token
                    // gets a key of its own.
                    if (definedColumn.HasMultipleColumns)
                    {
                        var value = string.Join(" ", row.Skip(definedColumn.Index));
                        inpColumnKeyValuePairs.Add(new InpColumnKey(definedColumn.Name, definedColumn.Index), value);
                        break;
                    }
                    else
                    {
                        inpColumnKeyValuePairs.Add(new InpColumnKey(InpFileMapper.GetColumnName(sectionPrefix, i), i), row[i]);
                    }
                }
                else
                {
                    inpColumnKeyValuePairs.Add(new InpColumnKey(i), row[i]);
                }
            }
            result.Add(new InpLine(inpColumnKeyValuePairs));
        }

        return result.ToArray();
    }

    /// <summary>
    /// Returns the text from the first case-insensitive '[' + prefix up to the next '[' or the end.
    /// The result includes the header line and trailing newlines, or is empty when the header is
    /// absent.
    /// </summary>
    public string GetSection(string sectionPrefix)
    {
        var index = FileContent.IndexOf("[" + sectionPrefix, StringComparison.OrdinalIgnoreCase);
        if (index == -1)
        {
            return string.Empty;
        }

        var endIndex = FileContent.IndexOf("[", index + 1);
        if (endIndex == -1)
        {
            endIndex = FileContent.Length;
        }
        

        return FileContent.Substring(index, endIndex - index);
    }

    /// <summary>
    /// Removes the whole section, header included. A missing section leaves the content unchanged.
    /// </summary>
    public void RemoveSection(string sectionPrefix)
    {
        var section = GetSection(sectionPrefix);
        if (section != string.Empty)
        {
            FileContent = FileContent.Replace(section, string.Empty);
        }
    }
    
    /// <summary>
    /// Returns the rest of the option's line, trimmed, so "FLOW_UNITS     CFS" gives "CFS". A
    /// missing option gives an empty string.
    /// </summary>
    public string GetOptionValue(string optionName)
    {
        var option = GetOptionLine(optionName);
        if (string.IsNullOrWhiteSpace(option))       
        {
            return string.Empty;
        }
        return option.Substring(optionName.Length).Trim();  
    }  
    
    /// <summary>
    /// A missing option yields an empty value, so the result is false unless value is empty.
    /// </summary>
    public bool HasOptionWithValue(string optionName, string value)
    {
        var actualValue = GetOptionValue(optionName);
        return actualValue.Equals(value, StringComparison.OrdinalIgnoreCase);
    }
    
    public bool HasSection(string sectionPrefix)
    {
        return FileContent.Contains("[" + sectionPrefix, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The name is the id column and only the value column is replaced. An existing line for the
    /// name is rewritten, and a missing one is appended to the OPTION section.
    /// </summary>
    public void ReplaceOption(string optionName, string newValue)
    {
        var optionKey = new InpColumnKey("OPTION", "Name");
        var optionValueKey = new InpColumnKey("OPTION", "Value");
        
        var optionLine = new InpLine(new Dictionary<InpColumnKey, string>
        {
            { optionKey, optionName },
            { optionValueKey, newValue }
        });

        InpColumnKey[] idColumns = [optionKey];
        InpColumnKey[] updateColumns = [optionValueKey];
        
        AddOrUpdateColumnsToSection("OPTION", [optionLine], idColumns, updateColumns);
    }

    /// <summary>
    /// Drops each row, header included, that contains any given string as a substring. The row is
    /// removed together with its following newline, so no empty line remains.
    /// </summary>
    public void RemoveFromSection(string section, List<string> linesToRemove)
    {
        var sectionContent = GetSection(section);
        var updatedSectionContent = sectionContent;
        if (string.IsNullOrEmpty(sectionContent))
        {
            return;
        }

        var sectionRows = sectionContent.Split(Environment.NewLine);

        foreach (var sectionRow in sectionRows)
        {
            foreach (var lineToRemove in linesToRemove)
            {
                if (sectionRow.Contains(lineToRemove))
                {
                    updatedSectionContent = updatedSectionContent.Replace(sectionRow + Environment.NewLine, string.Empty);
                }
            }
        }

        FileContent = FileContent.Replace(sectionContent, updatedSectionContent);
    }

    public void SaveFile(string path)
    {
        File.WriteAllText(path, GetContent());
    }

    /// <summary>
    /// The header is the bracket line plus the ';' lines directly under it. An absent section gets
    /// a header built from the prefix and no lines.
    /// </summary>
    private InpSection GetInpSection(string sectionPrefix)
    {
        var sectionContent = GetSection(sectionPrefix);
        if (string.IsNullOrEmpty(sectionContent))
        {
            return new InpSection
            {
                SectionPrefix = sectionPrefix,
                Header = $"[{sectionPrefix}]",
                Content = []
            };
        }
        
        var sectionRows = sectionContent.Split(Environment.NewLine);

        var headerRows = new List<string> { sectionRows[0] };
        int indexRow = 1;
        for (; indexRow < sectionRows.Length; indexRow++)
        {
            var row = sectionRows[indexRow];
            if (row.StartsWith(";"))
            {
                headerRows.Add(row);
                continue;
            }
            break;
        }
        // Becomes the full header name, which can be longer than the prefix that found it.
        var sectionName = headerRows[0].Replace("[", string.Empty).Replace("]", string.Empty);
        var header = string.Join(Environment.NewLine, headerRows);
        // ';' rows after the first data row stay in and are parsed as data.
        var contentRows = RemoveEmptyLines(sectionRows.Skip(indexRow).ToArray());
        
        var parsedLines = GetLinesFromContent(contentRows, sectionPrefix).ToList();

        return new InpSection
        {
            SectionPrefix = sectionName,
            Header = header,
            Content = parsedLines  
        };
    }

    /// <summary>
    /// Only a ';' in the first position marks a comment.
    /// </summary>
    private string[] RemoveCommentedLines(string[] lines)
    {
       return lines.Where(line => line.StartsWith(";") == false).ToArray();
    }

    private string[] RemoveEmptyLines(string[] lines)
    {
        return lines.Where(line => string.IsNullOrWhiteSpace(line) == false).ToArray();
    }
        
    /// <summary>
    /// Takes the text from the option name's first occurrence anywhere in the OPTION section up to
    /// the end of that line.
    /// </summary>
    private string GetOptionLine(string optionName)
    {
        var section = GetSection("OPTION");
        var index = section.IndexOf(optionName);
        if (index == -1)
        {
            return string.Empty;
        }
        var endIndex = section.IndexOf(Environment.NewLine, index);
        if (endIndex == -1)
        {
            endIndex = section.Length;
        }
        return section.Substring(index, endIndex - index);
    }
}
