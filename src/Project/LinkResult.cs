/*
 * Holds one link's simulated result series under its name: depth, flow and capacity samples plus
 * per-pollutant results, with a date check against the run window. The constructor starts each
 * list empty.
 */
using FendaVia.Influx.Swmm.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Swmm.Project
{
  internal class LinkResult : IResult
  {
    public LinkResult(string name)
    {
      Name = name;
      Depth = new List<SampleDouble>();
      Flow = new List<SampleDouble>();
      Capacity = new List<SampleDouble>();
      Pollutants = new List<PollutantResult>();
    }

    public string Name { get; set; }

    public List<SampleDouble> Flow { get; private set; }

    public List<SampleDouble> Depth { get; set; }

    public List<SampleDouble> Capacity { get; set; }

    public List<PollutantResult> Pollutants { get; set; }



    public void CheckIntegrity(DateTime start, DateTime end)
    {

      // The margin equals the run length, so a 10:00–12:00 window accepts samples from 08:00 to
      // 14:00; a sample at 14:01 throws. Pollutant samples are not checked.
      TimeSpan allowedMargin = end - start;

      var checkDepth = Depth.Any(e => e.Date > end.Add(allowedMargin) || e.Date < start.Add(-allowedMargin));
      var checkFlow = Flow.Any(e => e.Date > end.Add(allowedMargin) || e.Date < start.Add(-allowedMargin));
      var checkCapacity = Capacity.Any(e => e.Date > end.Add(allowedMargin) || e.Date < start.Add(-allowedMargin));

      if (checkDepth | checkFlow | checkCapacity)
        throw new NotSupportedException(SwmmResources.InvalidResultDates);

    }

    public SampleDouble[] GetSamples(SwmmOutputType resultType)
    {
      // Every output type throws here, even those with stored series.
      throw new NotSupportedException();
    }
  }
}
