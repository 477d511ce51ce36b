using FendaVia.Influx.Swmm.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Swmm.Project
{
  /// <summary>
  /// Class to contain the nodes result in SWMM.
  /// </summary>
  internal class NodeResult:IResult
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">The name of the node in it starts the result</param>
    public NodeResult(string name)
    {
      Name = name;
      Depth = new List<SampleDouble>();
      Inflow = new List<SampleDouble>();
      Head = new List<SampleDouble>();
      Pollutants = new List<PollutantResult>();
    }

    /// <summary>
    /// The node name on with the result is recorded (the id is based on the name).
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// The inflow measures in the node
    /// </summary>
    public List<SampleDouble> Inflow { get; private set; }

    /// <summary>
    /// The node depth measured
    /// </summary>
    public List<SampleDouble> Depth { get; private set; }

    /// <summary>
    /// The node head measures
    /// </summary>
    public List<SampleDouble> Head { get; private set; }

    /// <summary>
    /// Pollutants recorded in the node
    /// </summary>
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
      // The margin equals the run length. With a start at 00:00 and an end at 02:00, samples from
      // 22:00 the day before to 04:00 are accepted.
      TimeSpan allowedMargin = end - start;

      var checkDepth = Depth.Any(e => e.Date > end.Add(allowedMargin) || e.Date < start.Add(-allowedMargin));
      var checkHead = Head.Any(e => e.Date > end.Add(allowedMargin) || e.Date < start.Add(-allowedMargin));
      var checkInflow = Inflow.Any(e => e.Date > end.Add(allowedMargin) || e.Date < start.Add(-allowedMargin));

      // Pollutant samples are not checked, only depth, head and inflow.
      if (checkDepth | checkInflow | checkHead)
        throw new NotSupportedException(SwmmResources.InvalidResultDates);
    }

    /// <summary>
    /// Each call returns a new array copy of the list, so changing the array does not change the
    /// stored samples.
    /// </summary>
    public SampleDouble[] GetSamples(SwmmOutputType outputType)
    {
      switch (outputType)
      {
        // Only depth and head can be returned. Inflow and every other type throw.
        case SwmmOutputType.Depth: return Depth.ToArray();
        case SwmmOutputType.Head: return Head.ToArray();
        default: throw new NotSupportedException();
      }

    }
  }
}
