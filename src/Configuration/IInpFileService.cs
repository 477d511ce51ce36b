using System.Collections.Generic;

namespace FendaVia.Influx.Swmm.Configuration
{
    /// <summary>
    /// Handles all operations to maintain consistency of the .inp
    /// </summary>
    public interface IInpFileService
    {
        /// <summary>
        /// Loads the specified file bytes.
        /// </summary>
        /// <param name="fileBytes">The file bytes.</param>
        void Load(byte[] fileBytes);

        /// <summary>
        /// Sets the content.
        /// </summary>
        /// <param name="content">The content.</param>
        void SetContent(string content);

        /// <summary>
        /// Gets the content.
        /// </summary>
        /// <returns>
        /// The in memory version of the .inp file
        /// </returns>
        string GetContent();

        /// <summary>
        /// Gets the values in the specified column for a section.
        /// </summary>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>The values in the section's column</returns>
        string[] GetValues(string sectionName, string columnName);

        /// <summary>
        /// Gets the lines of a given section. Ignores comments and lines with *WHITESPACE* or empty line separators are ignored.
        /// </summary>
        /// <param name="sectionPrefix">Name of the section</param>
        /// <returns>An array of InpLine objects, which contain the section, columns, and the value of the column separated by * | *</returns>
        InpLine[] GetLines(string sectionPrefix);

        /// <summary>
        /// Changes the lines of a specified type of section.
        /// </summary>
        /// <param name="sectionPrefix">The the section name or prefix.</param>
        /// <param name="lines">Name of the columns.</param>
        void ReplaceSection(string sectionPrefix, IEnumerable<string> lines);
         
        /// <summary>
        /// Change the existing section by the lines provided. Used normally for complicated sections.  
        /// </summary>
        /// <param name="sectionName">The section name for example</param>
        /// <param name="lines"></param>
        void AddToSection(string sectionName, IEnumerable<string> lines);

        /// <summary>
        /// Adds or Updates the columns to an specified section. If the line already exists then the column will be added as new, otherwise, the values will be updated.
        /// </summary>
        /// <param name="sectionPrefix">Name of the section.</param>
        /// <param name="lines">The lines.</param>
        /// <param name="idColumnKeys">The identifier column keys.</param>
        /// <param name="columnsToReplace">The columns to replace.</param>
        void AddOrUpdateColumnsToSection(string sectionPrefix, IEnumerable<InpLine> lines, InpColumnKey[] idColumnKeys, InpColumnKey[] columnsToReplace);

        /// <summary>
        /// Gets the section in whole as a sting. The string includes the section whitespace and the first encountered section line only. 
        /// 
        /// Sample start end.
        /// 
        /// [Section]
        /// 
        /// 
        /// ID 
        /// 1  1
        /// 
        /// </summary>
        /// <param name="sectionPrefix">Name of the section.</param>
        /// <returns>Returns the section as a string including the first encountered section line</returns>
        string GetSection(string sectionPrefix);

        /// <summary>
        /// Removes the section.
        /// </summary>
        /// <param name="sectionPrefix">The .inp section.</param>
        void RemoveSection(string sectionPrefix);

        /// <summary>
        /// Gets the value of an option entry. 
        /// </summary>
        /// <param name="optionName">Name of the option.</param>
        /// <returns>The value portion of the option entry. Or an empty string.</returns>
        string GetOptionValue(string optionName);

        /// <summary>
        /// Determines whether the file has an option with the specified value.
        /// </summary>
        /// <param name="optionName">Name of the option.</param>
        /// <param name="value">The value.</param>
        /// <returns>If the options has the name and value</returns>
        bool HasOptionWithValue(string optionName, string value);

        /// <summary>
        /// Determines whether the file has a non empty section, meaning a section with at least one declared element.
        /// </summary>
        /// <param name="sectionPrefix">Name of the section.</param>
        /// <returns>If the section has elements</returns>
        bool HasSection(string sectionPrefix);

        /// <summary>
        /// Replaces an option's value. Or does nothing if the option does not exist.
        /// </summary>
        /// <param name="optionName">Name of the option.</param>
        /// <param name="newValue">The new value.</param>
        void ReplaceOption(string optionName, string newValue);

        /// <summary>
        /// remove entries from given section
        /// </summary>
        /// <param name="section">inp file section name</param>
        /// <param name="linesToRemove">array of lines to remove</param>
        void RemoveFromSection(string section, List<string> linesToRemove);

        /// <summary>
        /// Save the file
        /// </summary>
        /// <param name="path"></param>
        void SaveFile(string path);
    }
}
