// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.Configuration.
using System.IO.Compression;
using FendaVia.Em2s;

namespace FendaVia.Influx.Configuration;

/// <summary>
/// Imports configuration entities from an uploaded file.
/// </summary>
public interface IConfigurationImport
{
    /// <summary>
    /// Creates entities from <paramref name="fileContent"/>.
    /// </summary>
    void Import(IConfigurationImportContext context, byte[] fileContent);

    /// <summary>
    /// Updates the entity <paramref name="entityTargetId"/> and its children from <paramref name="fileContent"/>.
    /// </summary>
    void Update(IConfigurationImportContext context, Guid entityTargetId, byte[] fileContent);
}

/// <summary>
/// Context of a configuration import: the entities it works on and the changes it makes.
/// </summary>
public interface IConfigurationImportContext
{
    /// <summary>
    /// Gets every entity of the configuration, including those added by the import and without those it deleted.
    /// </summary>
    EntityBase[] AllEntities { get; }

    /// <summary>
    /// Gets a directory the import can write files to.
    /// </summary>
    string WorkingDirectory { get; }

    /// <summary>
    /// Adds a new entity.
    /// </summary>
    void AddEntity(EntityBase entity);

    /// <summary>
    /// Marks an existing entity as updated.
    /// </summary>
    void UpdateEntity(EntityBase entity);

    /// <summary>
    /// Deletes an entity.
    /// </summary>
    void DeleteEntity(EntityBase entity);

    /// <summary>
    /// Reports a message to the user who runs the import.
    /// </summary>
    void ReportMessage(string message);
}

/// <summary>
/// Zip archive helpers.
/// </summary>
public static class ZipHelper
{
    /// <summary>
    /// Extracts every file of the zip archive <paramref name="zipFileName"/> into <paramref name="outputDirectory"/>
    /// (created if needed), keeping the archive folders, overwriting existing files.
    /// </summary>
    /// <returns>The full paths of the extracted files, in archive order.</returns>
    public static string[] UnZipFile(string zipFileName, string outputDirectory)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(zipFileName);
        ArgumentException.ThrowIfNullOrWhiteSpace(outputDirectory);

        var root = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(root);

        var files = new List<string>();
        using (var archive = ZipFile.OpenRead(zipFileName))
        {
            foreach (var entry in archive.Entries)
            {
                var path = Path.GetFullPath(Path.Combine(root, entry.FullName));
                if (!path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                {
                    throw new InvalidDataException("The archive entry '" + entry.FullName + "' lies outside the output directory.");
                }

                // Folder entries end with a separator and have no content.
                if (entry.FullName.EndsWith('/') || entry.FullName.EndsWith('\\'))
                {
                    Directory.CreateDirectory(path);
                    continue;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(path));
                entry.ExtractToFile(path, true);
                files.Add(path);
            }
        }

        return files.ToArray();
    }
}
