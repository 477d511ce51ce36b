using FendaVia.Influx.Swmm.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Swmm.Project
{
  public class SubcatchmentResult:IResult
  {
    public SubcatchmentResult(string name)
    {
      Name = name;
      RunOff = new List<SampleDouble>();
      SnowDepth = new List<SampleDouble>();
      Pollutants = new List<PollutantResult>();
    }

    public string Name { get; set; }
    public List<SampleDouble> RunOff { get; set; }
    public List<SampleDouble> SnowDepth { get; set; }
    public List<PollutantResult> Pollutants { get; set; }

    /// <summary>
    /// This function is used to check all results contain the dates contained in the Hyetos time period plus a little margin
    /// This is done because SWMM5 by default messes up the results with a maximum resolution of 4 Digits.
    /// this means that if the time series are recorded with a timestep of 1m and the simulation has those starts and ends
    /// StartDate: 11-01-2010 00:10:00 and endDate: 13-01-2010 00:50:00
    /// SWMM will record the result at a different date.
    /// The first result would be recorded as hour:10 and will be as hour:10
    /// The second one would be the difference between the start date and the recording timestamp gives 3,3 so the result will be in hour:13
    /// The rounding in this case would lead to a recording of the date in hour:13
    /// As this program only uses the last 4 decimals of the date there's a probability that this will ploit the Hyetos result by adding an extra sample when intersecting with other results.
    /// </summary>
    public void CheckIntegrity(DateTime start, DateTime end)
    {
      // Samples are allowed up to one run length outside the start and end. A one-day run accepts
      // dates from the day before the start through the day after the end.
      TimeSpan allowedMargin = end - start;

      var checkRunoff = RunOff.Any(e => e.Date > end.Add(allowedMargin) || e.Date < start.Add(-allowedMargin));
      var checkRunoffSnowDepth = SnowDepth.Any(e => e.Date > end.Add(allowedMargin) || e.Date < start.Add(-allowedMargin));

      // Only runoff and snow depth dates are checked. Pollutant samples are not.
      if (checkRunoff | checkRunoffSnowDepth)
        throw new NotSupportedException(SwmmResources.InvalidResultDates);
    }

    /// <summary>
    /// No output type is supported for catchments yet, so every call throws.
    /// </summary>
    public SampleDouble[] GetSamples(SwmmOutputType resultType)
    {
      throw new NotSupportedException();
    }
  }
}
