using System;
using System.Linq;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Swmm.Entities;

namespace FendaVia.Influx.Swmm.Configuration
{
    /// <summary>
    /// Service d'import de données SWMM
    /// </summary>
    public class SwmmImportService : ISwmmImportService, IConfigurationImport
    {
        /// <summary>
        /// Constructor : SwmmImportService
        /// </summary>
        public SwmmImportService()
        {
        }

        /// <summary>
        /// Méthode d'import
        /// </summary>
        /// <param name="context">Contexte d'import</param>
        /// <param name="fileContent">Contenu du fichier zip fournie</param>
        public void Import(IConfigurationImportContext context, byte[] fileContent)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Méthode d'écrasement d'import
        /// </summary>
        /// <param name="context">Contexte d'import</param>
        /// <param name="entityTargetId">Identifiant de l'élément à écraser</param>
        /// <param name="fileContent">Zip de l'élément à écraser</param>
        public void Update(IConfigurationImportContext context, Guid entityTargetId, byte[] fileContent)
        {
            // Single throws unless exactly one entity has the id. A target that is neither
            // hydraulic nor hydrologic is ignored without an error.
            var target = context.AllEntities.Single(e => e.Id == entityTargetId);

            // Import du système de drainage
            if (target is SwmmHydraulicModel)
            {
                // A new importer is created for each call because importers keep per-call state
                // such as the context and the project.
                SwmmImportHydraulic import = new SwmmImportHydraulic();
                import.Update(context, entityTargetId, fileContent);
                return;
            }

            // Import du BV
            if (target is SwmmHydrologicModel)
            {
                SwmmImportHydrologic import = new SwmmImportHydrologic();
                import.Update(context, entityTargetId, fileContent);
            }
        }
    }
}
