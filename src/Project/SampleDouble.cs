/*
 * Pairs one timestamp with one value; the result classes hold lists of these as time series.
 */
using System;

namespace FendaVia.Influx.Swmm.Project
{
  public class SampleDouble
  {
    public SampleDouble(DateTime date, double value)
    {
      Date = date;
      Value = value;
    }

    public double Value { get; set; }

    public DateTime Date { get; set; }
  }
}
