/*
 * Base for named series: subclasses give the section TagName; AddDataToSerie does nothing unless
 * overridden.
 */
namespace FendaVia.Influx.Swmm.Project.Model;

public abstract class BaseSerie : SwmmObject
{
    public abstract string TagName
    {
        get;
    }

    public abstract string Name
    {
        get; set;
    }

    public virtual void AddDataToSerie(string[] colonnes)
    {
    }
}
