/*
 * Represents a named time series of dated values. Values come in through
 * SetNewDatasFromTimeSerieDatas and go out as tab-separated rows, either bare or with the series
 * name in front. The FILE-line constructor and SetNewDatasFromTimeSerieDatas both point the series
 * at a file named after it plus ".dat".
 */
namespace FendaVia.Influx.Swmm.Project.Model;

using FendaVia.Em2s;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class TimeSerie : BaseSerie
{
    #region Constructors

    public TimeSerie()
    {
        this.DTValues = new List<TimeSerieData>();
    }

    public TimeSerie(string name)
        : this()
    {
        this.Name = name;
        this.NameId = name;
    }

    public TimeSerie(List<ProjectLine> lines)
        : this()
    {
        // With an empty list NameId is null. Only lines whose first field is FILE change the
        // object; other lines add no values.
        this.NameId = lines.FirstOrDefault()?.Name;
        foreach (var tsprop in lines)
        {
            if (tsprop.Properties[0].ToUpper().Equals("FILE")) 
            {
                // filename
                this.Type = TSType.FILE;
                // Example: a series named TS1 refers to TS1.dat.
                this.SetUpFileReference(this.NameId, this.NameId + ".dat"); 
            }
        }
    }
    #endregion

    #region Export Datas
    public string[] GetDatasForFileExport()
    {
        // Dates use a fixed month/day/year pattern; dates and values use the invariant culture.
        return this.DTValues.Select(p => SwmmParser.FormatParameters(p.DateHeure.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), p.Valeur.ToString(CultureInfo.InvariantCulture))).ToArray();
    }
    public string[] GetDatasForFileIntegration()
    {
        // Gives the same rows as GetDatasForFileExport, with the series name as the first field.
        return this.DTValues.Select(p => SwmmParser.FormatParameters(this.Name, p.DateHeure.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), p.Valeur.ToString(CultureInfo.InvariantCulture))).ToArray();
    }
    #endregion

    /// <summary>
    /// Static, so one value is shared by every series.
    /// </summary>
    public static DateTime DebutSimulation { get; set; }
    public TSType Type { get; private set; }

    public override string TagName { get { return "TIMESERIES"; } }

    public override string Name
    {
        get
        {
            return this.NameId;
        }

        set
        {
            this.NameId = value;
        }
    }

    public TimeserieFileReference FileReference { get; internal set; }
    internal List<TimeSerieData> DTValues { get; private set; }

    public void SetNewDatasFromTimeSerieDatas( TimeSerieData[] tsd) 
    {
        // Replaces the list rather than appending to it, so earlier values are dropped. The items
        // are the caller's own objects.
        this.DTValues = new List<TimeSerieData>();
        foreach(var serieDatum in tsd) {
            this.DTValues.Add(serieDatum);
        }
        this.SetUpFileReference(this.NameId, this.NameId + ".dat");
    }

    public void SetUpFileReference(string tsname, string fileName) { 
        if(!this.initialized)
            this.FileReference = new TimeserieFileReference(fileName, tsname);
    }

    private readonly bool initialized;

    public enum TSType
    {
        Unknow,
        DATETIME,
        TIMESPAN, 
        FILE, 
    }
}
