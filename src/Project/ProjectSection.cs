/*
 * Reads sections from the lines of a SWMM-style input file: each method finds the first line
 * starting with a bracketed header such as "[JUNCTIONS]" and walks the lines after it. Process and
 * ProcessTimeserie wrap each data line in a ProjectLine. ProcessRules groups the lines of the
 * control section into ControlRule objects, typed by the three ";;###RULE_" group tags. A missing
 * header yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Influx.Swmm.Project.Model;

namespace FendaVia.Influx.Swmm.Project
{
    internal class ProjectSection
    {
        private const string StartTagRule = ";;###RULE";
        private const string PumpRuleGroup = ";;###RULE_PUMP_GROUP";
        private const string DynamicRuleGroup = ";;###RULE_DYNAMIC";
        private const string LocalRuleGroup = ";;###RULE_LOCAL";

        /// <summary>
        /// Default overload, passing usedName as true to ProjectLine.
        /// </summary>
        public static List<ProjectLine> Process(string[] lines, string name)
        {
            return Process(lines, name, true);
        }

        public static List<ProjectLine> Process(string[] lines, string name, bool usedName)
        {
            var content = new List<ProjectLine>();
            var sectionName = string.Format("[{0}]", name);
            // A prefix match, so a header followed by trailing text still counts; only the first
            // match is used.
            var lineName = lines.FirstOrDefault(e => e.StartsWith(sectionName, StringComparison.InvariantCulture));
            if (lineName != null)
            {
                var index = Array.IndexOf(lines, lineName);
                index++;
                // The section ends at the next header or at the end of the file.
                while (index < lines.Length && !lines[index].StartsWith("["))
                {
                    var line = lines[index];
                    // Lines with a leading ";" and blank lines are dropped, so the result holds
                    // only data rows.
                    if (!line.StartsWith(";", StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrWhiteSpace(line))
                    {
                        var projectLine = new ProjectLine(line, usedName);
                        content.Add(projectLine);
                    }
                    index++;
                }
            }
            return content;
        }

        /// <summary>
        /// Builds one ControlRule per "RULE" block. Each rule gets the group type of the last tag
        /// seen above it, or Pump if no tag came yet. Its OrderPosition grows with its position in
        /// the file, which ProjectWriter sorts on to keep the original order within each group.
        /// </summary>
        internal static List<ControlRule> ProcessRules(string[] lines, string name)
        {
            var content = new List<ControlRule>();
            var conditions = new List<string>();
            var sectionName = string.Format("[{0}]", name);
            var lineName = lines.FirstOrDefault(e => e.StartsWith(sectionName, StringComparison.InvariantCulture));
            // Bumped when a pending rule is flushed and again on every tag line, so positions
            // increase but are not contiguous.
            var ruleIndex = 0;
            var ruleType = ControlRule.ControlRuleType.Pump;
            if (lineName != null)
            {
                var index = Array.IndexOf(lines, lineName) + 1;
                // The check scans the whole file, not just this section: exactly three lines must
                // start with the prefix, and each group tag must appear as a whole line
                // (case-insensitive). Otherwise NotSupportedException is thrown.
                if (lines.Where(e => e.StartsWith(StartTagRule)).Count() == 3 && 
                    lines.FirstOrDefault(e => PumpRuleGroup.Equals(e, StringComparison.InvariantCultureIgnoreCase)) != null &&
                    lines.FirstOrDefault(e => LocalRuleGroup.Equals(e, StringComparison.InvariantCultureIgnoreCase)) != null && 
                    lines.FirstOrDefault(e => DynamicRuleGroup.Equals(e, StringComparison.InvariantCultureIgnoreCase)) != null)
                {
                    while (index < lines.Length && !lines[index].StartsWith("["))
                    {
                        var line = lines[index];
                        if (!string.IsNullOrWhiteSpace(line))
                        {
                            if (line.StartsWith(StartTagRule, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // A tag closes the rule being collected. Trace: the pump tag moves
                                // the index 0→1, then come RULE R1 and its IF/THEN lines, then the
                                // dynamic tag. R1 is created with OrderPosition 1, and the index
                                // goes to 2, then to 3.
                                if (conditions.Count > 0)
                                {
                                    var rule = CreateRule(conditions, ruleIndex++, ruleType);
                                    content.Add(rule);
                                    // A new list rather than Clear(), so the list just handed to
                                    // CreateRule is not changed afterwards.
                                    conditions = new List<string>();
                                }
                                ruleIndex++;

                                // Case-sensitive exact comparison, unlike the case-insensitive
                                // test above; a tag in other casing reaches the default branch and
                                // throws.
                                switch (line)
                                {
                                    case LocalRuleGroup:
                                        ruleType = ControlRule.ControlRuleType.Local;
                                        break;

                                    case PumpRuleGroup:
                                        ruleType = ControlRule.ControlRuleType.Pump;
                                        break;

                                    case DynamicRuleGroup:
                                        ruleType = ControlRule.ControlRuleType.Dynamic;
                                        break;

                                    default:
                                        throw new NotSupportedException();
                                }
                            }

                            // No comment allowed in rule
                            if (!line.StartsWith(";", StringComparison.InvariantCultureIgnoreCase) && !line.StartsWith("RULE", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Every non-comment line that is not a RULE header belongs to the
                                // current rule; the tag line itself starts with ";" and is not
                                // kept.
                                conditions.Add(line);
                            }
                            else
                            {
                                // A RULE header starts a new rule: the previous one, if any, is
                                // flushed first, and the header becomes the first condition line.
                                if (line.StartsWith("RULE", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (conditions.Count > 0)
                                    {
                                        var rule = CreateRule(conditions, ruleIndex++, ruleType);
                                        content.Add(rule);
                                        conditions = new List<string>();
                                    }

                                    conditions.Add(line);
                                }
                            }
                        }
                        index++;
                    }

                    // Flushes the last rule, which no later tag or RULE line closes.
                    if (conditions.Count > 0)
                    {
                        var rule = CreateRule(conditions, ruleIndex++, ruleType);
                        content.Add(rule);
                    }
                }
                else
                {
                    throw new NotSupportedException(string.Format("Only 3 tags for control rules, just {0}, {1} and {2}", LocalRuleGroup, PumpRuleGroup, DynamicRuleGroup));
                }
            }
            return content;
        }

        /// <summary>
        /// The same walk as Process, but over a List, and it always passes usedName as false to
        /// ProjectLine.
        /// </summary>
        internal static List<ProjectLine> ProcessTimeserie(List<string> lines, string name)
        {
            var content = new List<ProjectLine>();
            var sectionName = string.Format("[{0}]", name);
            var lineName = lines.FirstOrDefault(e => e.StartsWith(sectionName, StringComparison.InvariantCulture));
            if (lineName != null)
            {
                var index = lines.IndexOf(lineName);
                index++;
                while (index < lines.Count && !lines[index].StartsWith("["))
                {
                    var line = lines[index];
                    if (!line.StartsWith(";", StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrWhiteSpace(line))
                    {
                        var projectLine = new ProjectLine(line, false);
                        content.Add(projectLine);
                    }
                    index++;
                }
            }
            return content;
        }

        private static ControlRule CreateRule(List<string> conditions, int ruleIndex, ControlRule.ControlRuleType ruleType)
        {
            return new ControlRule(conditions)
            {
                RuleType = ruleType,
                OrderPosition = ruleIndex
            };
        }
    }
}
