/*
 * Points a time series at an external data file. ToString writes the series name, the FILE keyword
 * and the file name, tab-separated.
 */
namespace FendaVia.Influx.Swmm.Project.Model;

public class TimeserieFileReference : TimeSerie
{
    public TimeserieFileReference()
    {
    }

    /// <summary>
    /// Constructing this runs the TimeSerie constructor, so DTValues starts out empty.
    /// </summary>
    internal TimeserieFileReference(string fileName, string tsname)
    {
        this.FileName = fileName;
        this.NameId = tsname;
    }
    #region Parameters

    public override string TagName 
    {
        get
        {
            return "TIMESERIES";
        }
    }

    public string FileName { get; internal set; }
    #endregion
    #region ToString
    public override string ToString()
    {
        return SwmmParser.FormatParameters(this.NameId, "FILE", this.FileName);
    }
    #endregion
}
