using System.Globalization;
using System.IO;

using FendaVia.Influx.Execution;
using FendaVia.Influx.Swmm.Entities;

namespace FendaVia.Influx.Swmm.Execution;

/// <summary>
/// Represents the execution of a SWMM (Stormwater Management Model) model.
/// </summary>
/// <typeparam name="TModel">The type of the SWMM model being executed.</typeparam>
public class SwmmModelExecution<TModel> : ModelExecution<TModel>
    where TModel : FendaVia.Influx.Entities.Model, ISwmmModel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SwmmModelExecution{TModel}"/> class.
    /// </summary>
    public SwmmModelExecution()
    {
    }

    /// <inheritdoc />
    public override bool UseFileStorage => true;

    /// <inheritdoc />
    public override bool PublicAccess => true;

    /// <inheritdoc />
    public override string RunDirectory => Path.Combine(InfluxEnvironment.DataDirectory, "Swmm", PathHelper.GetValidStringForFileName(Model.Name), string.Format(CultureInfo.CurrentCulture, "{0:00000000}", Id));

    /// <summary>
    /// Gets the output path for the hot startup file (hot start file).
    /// </summary>
    public string OutputHotStartFile => Path.Combine(RunDirectory, "HOTSTART.HSF");
}
