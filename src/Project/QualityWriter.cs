/*
 * Writes the project's water-quality data to QualityFile, replacing its content. It writes a
 * [QUALITY] section holding WaterTemperature's ToString() and an [AERATOR] section, each only when
 * its property is non-null.
 */
using System.Collections;
using System.IO;
using System.Text;
using FendaVia.Influx.Swmm.Project.Model;

namespace FendaVia.Influx.Swmm.Project
{
    internal static class QualityWriter
    {
        public static void SaveToFile(SwmmProject project)
        {
            // Must run before ProjectWriter saves if the title should link to this file, because
            // that link is written only when the file exists.
            using (var sw = new StreamWriter(System.IO.File.Open(project.QualityFile, FileMode.Create), Encoding.Default))
            {
                if (project.WaterTemperature != null)
                {
                    sw.WriteLine("[QUALITY]");
                    sw.WriteLine(project.WaterTemperature.ToString());
                    sw.WriteLine(string.Empty);
                }

                if (project.Aerators != null)
                    WriteSection(sw, "AERATOR", project.Aerators);
            }
        }

        /// <summary>
        /// The same layout as ProjectWriter.WriteSection: a header, one ToString() line per element
        /// (or per item of each element with islistOfList), an optional blank line after each, and
        /// a closing blank line.
        /// </summary>
        private static void WriteSection(StreamWriter writer, string sectionName, IEnumerable list, bool islistOfList = false, bool spaceEachElement = false)
        {
            writer.WriteLine("[{0}]", sectionName);
            if (list != null)
            {
                foreach (var element in list)
                {
                    if (islistOfList)
                    {
                        foreach (var obj in (IEnumerable)element)
                        {
                            writer.WriteLine(obj);
                        }

                        if (spaceEachElement)
                            writer.WriteLine(string.Empty);
                    }
                    else
                    {
                        writer.WriteLine(element);
                        if (spaceEachElement)
                            writer.WriteLine(string.Empty);
                    }
                }
            }
            writer.WriteLine(string.Empty);
        }
    }
}
