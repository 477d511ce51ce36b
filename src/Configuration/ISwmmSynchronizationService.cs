using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Swmm.Entities;
using System.Collections.Generic;

namespace FendaVia.Influx.Swmm.Configuration
{
    /// <summary>
    /// This class is responsible for synchronizing influx SwmmHydraulicStructure and the .inp files used by the SWMM5 program.
    ///
    /// The SwmmImport should catch all MODIFICATIONS that influx made to the SwmmHydraulicStructure(s), and have that component perform the updates to the .inp file(s)
    ///
    /// The SwmmExport will be responsible for updating the influx database to reflect the modifications to the underlying .inp files * after * program execution.
    /// </summary>
    public interface ISwmmSynchronizationService
    {
        /// <summary>
        /// Generates the model structure.
        /// </summary>
        /// <param name="inpFileService">The inpFileService.</param>
        /// <param name="projectionSystem">Projection System to convert the coordinates.</param>
        /// <returns>The model structure</returns>
        HydraulicModelStructure GenerateModelStructure(IInpFileService inpFileService, ProjectionSystem projectionSystem);

        /// <summary>
        /// Gets the branches from INP file
        /// </summary>
        /// <param name="inpFileService">The inpFileService.</param>
        /// <returns>The list of branches from INP file</returns>
        List<SwmmBranch> GetBranchesFromInp(IInpFileService inpFileService);
    }
}
