/*
 * Holds one time-stamped value of a series: DateHeure is the time and Valeur the value.
 */
namespace FendaVia.Influx.Swmm.Project.Model;

using System;

public class TimeSerieData
{
    public TimeSerieData(DateTime reference, double value)
    {
        this.DateHeure = reference;
        this.Valeur = value;
    }

    public TimeSerieData()
    {
    }

    public DateTime DateHeure { get; set; }

    public double Valeur { get; set; }
}
