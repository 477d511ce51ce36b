using System.Collections.Generic;

namespace FendaVia.Influx.Swmm.Project
{
  /// <summary>
  /// This class is to have the result of a pollutant result for a node.
  /// </summary>
  public class PollutantResult
  {

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="name">the name of the pollutant</param>
    public PollutantResult(string name)
    {
      Name = name;
      // Both lists start empty and never null, so callers can add samples straight away.
      Samples = new List<SampleDouble>();
      BuildUpSamples = new List<SampleDouble>();
    }


    /// <summary>
    /// The Pollutant Name
    /// </summary>
    public string Name { get; set; }


    /// <summary>
    /// All the results recorded.
    /// </summary>
    public List<SampleDouble> Samples { get; set; }

    /// <summary>
    /// All the results recorded by the buildup methodservice (load in the Swmm Data).
    /// </summary>
    public List<SampleDouble> BuildUpSamples { get; set; }
  }
}
