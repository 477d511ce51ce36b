namespace FendaVia.Influx.Swmm.Entities;

/// <summary>
///     Represents SWAN runoff output results used for <see cref="InputFileOption.IafCategories" />.
/// </summary>
public class SwanOutputType
{
    /// <summary>
    /// Has no members; it acts as a type marker only.
    /// </summary>
    public SwanOutputType()
    {
    }
}
