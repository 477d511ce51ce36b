/*
 * Builds the text lines of one control rule. CreateRule makes a builder with a name, the fluent
 * Add methods append condition and action lines, and Process joins them into a ControlRule. The
 * first condition line starts with IF and later ones with AND; the first action starts with THEN
 * and later ones with AND.
 */
namespace FendaVia.Influx.Swmm.Project
{
  using System;
  using System.Collections.Generic;
  using FendaVia.Em2s;
  using FendaVia.Influx.Swmm.Project.Model;

  internal class ControlRuleBuilder
  {
    private readonly List<string> Conditions;
    private readonly List<string> Actions;

    private ControlRuleBuilder(string name)
    {
      Name = name;
      Conditions = new List<string>();
      Actions = new List<string>();
    }

    public string Name { get; private set; }

    /// <summary>
    /// Process does not check this itself, so callers test CanProcess to avoid building a rule that
    /// has conditions but no action.
    /// </summary>
    public bool CanProcess => Actions.Count > 0;

    private string FullName => "RULE {0}".FormatInvariantCulture(Name);

    public static ControlRuleBuilder CreateRule(string name)
    {
      return new ControlRuleBuilder(name);
    }

    public ControlRuleBuilder AddStartTimeCondition(TimeSpan step)
    {
      var line = "IF ";
      if (Conditions.Count > 0)
      {
        line = "AND ";
      }

      // Hours are written as the truncated TotalHours so spans over a day are not wrapped, then
      // minutes and seconds come from the custom format; for 1 day 2 h 5 min 30 s this gives
      // 26:05:30.
      line += "SIMULATION TIME > {0}{1:\\:mm\\:ss}".FormatInvariantCulture(Math.Truncate(step.TotalHours), step);
      Conditions.Add(line);
      return this;
    }

    public ControlRuleBuilder AddEndTimeCondition(TimeSpan step)
    {
      var line = "IF ";
      if (Conditions.Count > 0)
      {
        line = "AND ";
      }

      line += "SIMULATION TIME <= {0}{1:\\:mm\\:ss}".FormatInvariantCulture(Math.Truncate(step.TotalHours), step);
      Conditions.Add(line);
      return this;
    }

    public ControlRuleBuilder AddDepthCondition(string nodeName, double depth)
    {
      return AddValueCondition("NODE", nodeName, "DEPTH", depth);
    }

    public ControlRuleBuilder AddFlowCondition(string linkName, double flow)
    {
      return AddValueCondition("LINK", linkName, "FLOW", flow);
    }

    public ControlRuleBuilder AddTimeSeriesAction(string regulatorType, string linkName, string serieName)
    {
      var line = "THEN ";
      if (Actions.Count > 0)
      {
        line = "AND ";
      }

      line += "{0} {1} SETTING = TIMESERIES {2}".FormatInvariantCulture(regulatorType, linkName, serieName);
      Actions.Add(line);

      return this;
    }

    public ControlRuleBuilder AddPIDAction(string regulatorType, string linkName, double proportional, double integral, double derivative)
    {
      var line = "THEN ";
      if (Actions.Count > 0)
      {
        line = "AND ";
      }

      var parameters = "{0} {1} {2}".FormatInvariantCulture(proportional, integral, derivative);
      line += "{0} {1} SETTING = PID {2}".FormatInvariantCulture(regulatorType, linkName, parameters);
      Actions.Add(line);

      return this;
    }

    public ControlRule Process()
    {
      // The RULE header always comes first, then all conditions, then all actions, whatever order
      // the Add methods were called in.
      var conditions = new List<string> { FullName };
      conditions.AddRange(Conditions);
      conditions.AddRange(Actions);
      return new ControlRule(conditions);
    }

    private ControlRuleBuilder AddValueCondition(string elementType, string elementName, string regulationType, double value)
    {
      var line = "IF ";
      if (Conditions.Count > 0)
      {
        line = "AND ";
      }

      // Used for both node depth and link flow; AddDepthCondition("N1", 0) as the first condition
      // yields "IF NODE N1 DEPTH <> 0".
      line += "{0} {1} {2} <> {3}".FormatInvariantCulture(elementType, elementName, regulationType, value);
      Conditions.Add(line);
      return this;
    }
  }
}
