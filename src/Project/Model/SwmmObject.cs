/*
 * Base for model objects, giving each of them its NameId identifier.
 */
namespace FendaVia.Influx.Swmm.Project.Model;

public abstract class SwmmObject
{
    #region Parameters

    public string NameId { get; set; }
    #endregion
}
