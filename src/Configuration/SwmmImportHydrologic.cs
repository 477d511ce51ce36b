using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Swmm.Configuration.Converter;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Project;
using FendaVia.Influx.Swmm.Project.Model;
using File = System.IO.File;

namespace FendaVia.Influx.Swmm.Configuration
{
    /// <summary>
    /// Class d'import de données SWMM
    /// </summary>
    public class SwmmImportHydrologic : IConfigurationImport
    {
        /// <summary>
        /// Constructor : SwmmImportHydrologic
        /// </summary>
        public SwmmImportHydrologic()
        {
        }
        
        /// <summary>
        /// Gets or sets the SwmmHydrologicModel
        /// </summary>
        public SwmmHydrologicModel SwmmHydrologicModel { get; set; }

        /// <summary>
        /// Gets or sets the Context
        /// </summary>
        private IConfigurationImportContext Context { get; set; }
        
        /// <summary>
        /// Gets or sets the Project swmm
        /// </summary>
        private SwmmProject Project { get; set; }

        /// <summary>
        /// Gets or sets the extracted files from zip
        /// </summary>
        private List<string> ExtractedFiles { get; set; }

        public void Import(IConfigurationImportContext context, byte[] fileContent)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Mise à jour de l'import sur base du fichier zip fourni
        /// </summary>
        /// <param name="context">Contexte de l'import</param>
        /// <param name="entityTargetId">Identifiant de l'élément cible</param>
        /// <param name="fileContent">Contenu du fichier zip</param>
        public void Update(IConfigurationImportContext context, Guid entityTargetId, byte[] fileContent)
        {
            this.Context = context;
            // Single throws when the id does not match exactly one hydrologic model, and this
            // happens before any file is written.
            this.SwmmHydrologicModel =
                context.AllEntities.OfType<SwmmHydrologicModel>().Single(e => e.Id == entityTargetId);

            // Creation des dossiers de travails si inexistants
            PathHelper.CreateDirectoriesIfNotExists(this.Context.WorkingDirectory);

            // Extraction des fichiers du zip fourni
            this.ExtractedFiles = this.ExtractZippedFiles(fileContent);

            try
            {
                // Recherche du fichier .inp
                var inpFileName = this.ExtractedFiles.First(f => f.EndsWith(".inp", StringComparison.OrdinalIgnoreCase));

                // Lecture du contenu
                byte[] fileContentInp = File.ReadAllBytes(inpFileName);

                // Lecture du projet
                this.Context.ReportMessage(SwmmResources.LoadingModel);

                // Chargement du projet SWMM .
                this.Project = ProjectReader.Read(inpFileName);

                // Mise à jour des données du model|emplacements
                this.UpdateEntities();

                // Mise à jour des options de calculs de debit
                this.UpdateOptions();

                // FileContent is assigned only once the project is parsed and applied, so a
                // refused file leaves the model in memory with its previous bytes.
                this.SwmmHydrologicModel.FileContent = fileContentInp;

                // Sauvegarde du model
                this.Context.UpdateEntity(this.SwmmHydrologicModel);

                // Force mise à jour de la version du model
                this.SwmmHydrologicModel.ModelVersion = DateTime.UtcNow.ToString(CultureInfo.CurrentCulture);

            }
            catch (Exception ex)
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, SwmmResources.NoUpdated, ex.Message));
            }
            finally
            {
                // Nettoyage des fichiers extraits
                foreach (var extractedFile in this.ExtractedFiles)
                {
                    if (File.Exists(extractedFile))
                    {
                        File.Delete(extractedFile);
                    }
                }
            }
        }

        /// <summary>
        /// Mise à jour des options de calculs à partir des informations fournies par le projet SWMM
        /// </summary>
        private void UpdateOptions()
        {
            // Load wet step
            this.SwmmHydrologicModel.WetStep = TimeSpan.Parse(this.Project.Options.GetProperty("WET_STEP"), CultureInfo.InvariantCulture);
            this.Context.ReportMessage(SwmmResources.UpdatedWetStep);

            // Load dry step
            this.SwmmHydrologicModel.DryStep = TimeSpan.Parse(this.Project.Options.GetProperty("DRY_STEP"), CultureInfo.InvariantCulture);
            this.Context.ReportMessage(SwmmResources.UpdatedDryStep);

        }

        /// <summary>
        /// Méthode privée d'extraction du contenu du zip
        /// </summary>
        /// <param name="fileContent">Contenu du zip</param>
        /// <returns>Liste des fichiers extrait du zip</returns>
        private List<string> ExtractZippedFiles(byte[] fileContent)
        {
            // The archive is always written under the same fixed name, so two imports sharing a
            // working directory would overwrite each other. The file is removed in the finally
            // block.
            var fileName = Path.Combine(this.Context.WorkingDirectory, "catchs.zip");
            List<string> contentFiles = new List<string>();

            try
            {
                File.WriteAllBytes(fileName, fileContent);

                contentFiles = ZipHelper.UnZipFile(fileName, this.Context.WorkingDirectory).ToList();
                // Null entries returned by the unzip helper are dropped, so the .inp search never
                // sees a null.
                contentFiles.RemoveAll(f => f == null);
            }
            catch
            {
                throw;
            }
            finally
            {
                File.Delete(fileName);
            }

            return contentFiles;
        }

        /// <summary>
        /// Méthode privée de mise à jour des données
        /// </summary>
        private void UpdateEntities()
        {
            // Time series, or outfalls that name one, stop the import before any subcatchment or
            // pollutant is touched.
            if (this.Project.TimeSeries.Count > 0 || this.Project.ProjectNodes.OfType<Project.Model.Outfall>().Count(e => !string.IsNullOrWhiteSpace(e.TSName)) > 0)
            {
                //Séries temporelles ne sont pas supportées actuellement
                Context.ReportMessage(SwmmResources.ImportTimeSerieForbidden);
                throw new NotSupportedException(SwmmResources.ImportTimeSerieForbidden);
            }


            // Mise à jour des subcatchments
            SwmmHydrologicObjectConverter<Project.Model.Subcatchment, Entities.Subcatchment>.Create(this.SwmmHydrologicModel, this.Project)
                .Add(e => e.NameId, e => e.Name) // Identifiant
                .Add(e => e.OutId, e => e.NodeId) // Node sortie
                .Add(e => e.PercentImperviousness, e => e.PercentImperviousness) // Pourcentage imperméé
                .Add(e => e.Area, e => e.Area) // Surface
                .Add(e => e.Width, e => e.Width)
                .Add(e => e.Slope, e => e.Slope)
                .Add(e => e.Clength, e => e.Clength)
                .Add(e => e.RainGage, e => e.RainGage)
                .Process(this.Context);

            // Mise à jour des pollutants
            SwmmHydrologicObjectConverter<Project.Model.Pollutant, Entities.Pollutant>.Create(this.SwmmHydrologicModel, this.Project)
                .Add(e=>e.NameId, e=>e.Name)
                .Add(e=>e.Units, e=>e.Units)
                .Add(e=>e.RainConcentration, e=>e.RainConcentration)
                .Add(e=>e.GroundWaterConcentration, e=>e.GroundWaterConcentration)
                .Add(e=>e.InfiltrationInflowConcentration, e=>e.InfiltrationInflowConcentration)
                .Add(e=>e.DecayCoefficient, e=>e.DecayCoefficient)
                .Add(e=>e.SnowOnly, e=>e.SnowOnly)
                .Add(e=>e.CoPollutant, e=>e.CoPollutant)
                .Add(e=>e.CoFraction, e=>e.CoFraction)
                .Add(e=>e.DryWeatherSanitaryFlowConcentration, e=>e.DryWeatherSanitaryFlowConcentration)
                .Add(e=>e.InitialConcentration, e=>e.InitialConcentration)
                .Process(this.Context);
        }
    }
}
