/*
 * Holds hot-start values for one element: the base class keeps depth, flow and a pollutant value
 * list that starts empty, and HotStartLink adds a link setting.
 */
namespace FendaVia.Influx.Swmm.Project
{
  using System.Collections.Generic;

  internal abstract class HotStartElement
  {
    internal HotStartElement(double depth, double flow)
    {
      Flow = flow;
      Depth = depth;
      Polluts = new List<double>();
    }

    public double Depth { get; private set; }

    public double Flow { get; private set; }

    public List<double> Polluts { get; private set; }
  }

  internal class HotStartLink : HotStartElement
  {
    public HotStartLink(double depth, double flow, double setting)
      : base(depth, flow)
    {
      Setting = setting;
    }

    public double Setting { get; private set; }
  }
}
