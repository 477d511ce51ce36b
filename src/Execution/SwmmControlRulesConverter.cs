/*
 * Turns hydraulic control rules into the lines of a SWMM rules section, plus named line data
 * sources that the generated actions refer to as timeseries. The public entry point groups rules
 * by type. It splits position and flow groups into forecast and hindcast subsets by comparing each
 * rule's end time with the forecast time, and gives every other rule its own block. Each block
 * follows SWMM's order: a blank separator, the RULE name, IF/AND conditions, one THEN action and a
 * priority. Position rules not of the standard origin are converted from a level to a fraction of
 * opening before they feed a timeseries.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Swmm.Tasks;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace FendaVia.Influx.Swmm.Execution
{
    public static class SwmmControlRulesConverter
    {
        /// <summary>
        /// Maps each position rule one to one onto a gate position rule with the same link, window
        /// and priority, a converted value and a timeseries origin. A rule whose link id is not in
        /// links throws NotFoundException, so no partial list is returned.
        /// </summary>
        public static List<Model.Hydraulic.ControlRuleBase> ConvertPositionRulesToOpeningPercentageRules(
            List<Model.Hydraulic.ControlRuleBase> positionRules, IReadOnlyCollection<Model.Hydraulic.Link> links)
        {
            var openingPercentageRules = new List<Model.Hydraulic.ControlRuleBase>();
            foreach (var positionRule in positionRules)
            {
                var interval = new InfluxPeriodInterval(positionRule.StartTime, positionRule.EndTime);
                var link = links.FirstOrDefault(l => l.Id == positionRule.LinkId);
                if (link == null)
                {
                    throw new NotFoundException($"Link {positionRule.LinkId} not found.");
                }

                var openingPercentage = ConvertPositionToOpeningPercentage(positionRule.Value, link,
                    positionRule.RuleEntityType);
                openingPercentageRules.Add(new Model.Hydraulic.GatePositionControlRule(positionRule.LinkId, interval,
                    positionRule.Priority, openingPercentage, Model.Hydraulic.PositionForcingRuleType.Timeseries));
            }

            return openingPercentageRules;
        }

        public static SwmmControlRulesResult ConvertControlRulesToInpFormat(
            List<Model.Hydraulic.ControlRuleBase> controlRules, SwmmModelRunStartInfo startInfo,
            IReadOnlyCollection<Model.Hydraulic.Link> links)
        {
            var result = new SwmmControlRulesResult();
            var groupByType = controlRules.GroupBy(x => x.Type);
            foreach (var typeGroup in groupByType)
            {
                switch (typeGroup.Key)
                {
                    case Model.Hydraulic.ControlRuleType.PositionRegulation:
                    {
                        // Standard and other-origin position rules go into separate blocks because
                        // GetActions decides from a block's first rule whether to convert values,
                        // and GetRuleName labels the two blocks OPENING_PERCENTAGE and POSITION so
                        // their names differ.
                        var positionRules = typeGroup.Select(x => x as Model.Hydraulic.GatePositionControlRule);
                        var standardRules = positionRules.Where(x =>
                            x.OriginType == Model.Hydraulic.PositionForcingRuleType.Standard);
                        var standardResult = GetHindcastAndForecastRules(standardRules, startInfo, links);
                        result.ControlRules.AddRange(standardResult.ControlRules);
                        result.FilesToCreate.AddRange(standardResult.FilesToCreate);

                        var timeseriesRules = positionRules.Except(standardRules);
                        var timeseriesResult = GetHindcastAndForecastRules(timeseriesRules, startInfo, links);
                        result.ControlRules.AddRange(timeseriesResult.ControlRules);
                        result.FilesToCreate.AddRange(timeseriesResult.FilesToCreate);

                        break;
                    }
                    case Model.Hydraulic.ControlRuleType.FlowRegulation:
                    {
                        var pidResult = GetHindcastAndForecastRules(typeGroup, startInfo, links);
                        result.ControlRules.AddRange(pidResult.ControlRules);
                        result.FilesToCreate.AddRange(pidResult.FilesToCreate);
                        break;
                    }
                    default:
                    {
                        foreach (var rule in typeGroup)
                        {
                            // Each remaining rule gets its own block, labelled Forecast if it ends
                            // after the forecast time. Its index in the full controlRules list
                            // keeps the block names apart when the rule name and type repeat.
                            var samplesType = rule.EndTime > startInfo.TimeOfForecast ? "Forecast" : "Hindcast";
                            var ruleResult =
                                ConvertRulesToInpFormat(new List<Model.Hydraulic.ControlRuleBase>() { rule },
                                    startInfo,
                                    samplesType, controlRules.IndexOf(rule), links);
                            result.ControlRules.AddRange(ruleResult.ControlRules);
                            result.FilesToCreate.AddRange(ruleResult.FilesToCreate);
                        }

                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Writes at most one block per subset, forecast first. Both blocks use index 0, so their
        /// names differ only by the Forecast or Hindcast prefix, and an empty subset adds no lines.
        /// </summary>
        private static SwmmControlRulesResult GetHindcastAndForecastRules(IEnumerable<Model.Hydraulic.ControlRuleBase>
            rules, SwmmModelRunStartInfo startInfo, IReadOnlyCollection<Model.Hydraulic.Link> links)
        {
            var result = new SwmmControlRulesResult();

            var forecastRules = rules.Where(x => x.EndTime > startInfo.TimeOfForecast);
            var hindcastRules = rules.Except(forecastRules);
            var forecastResult = ConvertRulesToInpFormat(forecastRules.ToList(), startInfo,
                "Forecast", 0, links);
            result.ControlRules.AddRange(forecastResult.ControlRules);
            result.FilesToCreate.AddRange(forecastResult.FilesToCreate);

            var hindcastResult = ConvertRulesToInpFormat(hindcastRules.ToList(), startInfo,
                "Hindcast", 0, links);
            result.ControlRules.AddRange(hindcastResult.ControlRules);
            result.FilesToCreate.AddRange(hindcastResult.FilesToCreate);

            return result;
        }

        /// <summary>
        /// Converts a level into a fraction from 0 to 1 of the link's opening, clamped at the
        /// upstream invert and roof. For a weir, a higher level gives less opening: with invert 2
        /// and roof 4, a value of 3.5 gives (3.5 - 4) / (2 - 4) = 0.25. For a valve the scale is
        /// reversed, so 3.5 gives 0.75. When roof equals invert, one of the clamps catches every
        /// value before the division. Other entity types throw NotImplementedException.
        /// </summary>
        private static double ConvertPositionToOpeningPercentage(double value, Model.Hydraulic.Link link, Type type)
        {
            if (type == typeof(Entities.SwmmWeirControlRule))
            {
                if (value >= link.UpstreamRoof)
                {
                    return 0;
                }

                if (value <= link.UpstreamInvert)
                {
                    return 1;
                }

                return (value - link.UpstreamRoof) / (link.UpstreamInvert - link.UpstreamRoof);
            }

            if (type == typeof(Entities.SwmmValveControlRule))
            {
                if (value <= link.UpstreamInvert)
                {
                    return 0;
                }

                if (value >= link.UpstreamRoof)
                {
                    return 1;
                }

                return (value - link.UpstreamInvert) / (link.UpstreamRoof - link.UpstreamInvert);
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// The first rule supplies the block's name, its condition and the action target, and every
        /// rule in the list feeds the timeseries data source. An empty list returns an empty
        /// result, so callers can pass empty subsets.
        /// </summary>
        private static SwmmControlRulesResult ConvertRulesToInpFormat(List<Model.Hydraulic.ControlRuleBase> controlRules,
            SwmmModelRunStartInfo startInfo, string samplesType, int index,
            IReadOnlyCollection<Model.Hydraulic.Link> links)
        {
            var result = new SwmmControlRulesResult();
            if (!controlRules.Any())
            {
                return result;
            }

            var firstRule = controlRules.FirstOrDefault();

            result.ControlRules.Add(string.Empty);
            // Replacing spaces keeps the name a single token. For example, Forecast, rule name
            // "Gate A", the POSITION label and index 0 give RULE Forecast_Gate_A_POSITION_0.
            // GetActions also reuses this name for the timeseries.
            var ruleName = GetRuleName(firstRule, samplesType, index).Replace(" ", "_");
            var ruleId = "RULE " + ruleName;
            result.ControlRules.Add(ruleId);

            var conditions = GetConditions(controlRules, startInfo.StartTime, startInfo.EndTime);
            result.ControlRules.AddRange(conditions);

            var actionsResult = GetActions(controlRules, links, ruleName);
            result.ControlRules.AddRange(actionsResult.ControlRules);
            result.FilesToCreate.AddRange(actionsResult.FilesToCreate);

            var priority = GetPriority();
            result.ControlRules.Add(priority);

            return result;
        }

        /// <summary>
        /// Every block gets this same priority, whatever Priority its rules carry.
        /// </summary>
        private static string GetPriority()
        {
            return "PRIORITY 4";
        }

        private static IEnumerable<string> GetConditions(List<Model.Hydraulic.ControlRuleBase> controlRules,
            DateTime runStartTime, DateTime runEndTime)
        {
            var conditions = new List<string>();
            var firstRule = controlRules.FirstOrDefault();
            if (firstRule == null)
            {
                return conditions;
            }

            // A flow or water level condition holds whenever the measured flow or node depth
            // differs from the rule value. These branches are tested before the type check below,
            // so such rules also go on to the time window.
            if (firstRule is Model.Hydraulic.FlowControlRule flowControlRule)
            {
                conditions.Add(
                    "IF LINK " + flowControlRule.ModelLinkToRegulate + " FLOW <> " +
                    firstRule.Value.ToString(CultureInfo.InvariantCulture));
            }
            else if (firstRule is Model.Hydraulic.WaterLevelControlRule waterLevelControlRule)
            {
                conditions.Add("IF NODE " + waterLevelControlRule.NodeId + " DEPTH <> " +
                               firstRule.Value.ToString(CultureInfo.InvariantCulture));
            }
            else if (firstRule.Type == Model.Hydraulic.ControlRuleType.PositionRegulation ||
                     firstRule.Type == Model.Hydraulic.ControlRuleType.FlowRegulation)
            {
                // Position and flow regulation rules of other classes get a condition that holds
                // from the start of the run. Timing is left to the timeseries, so these rules skip
                // the time window.
                conditions.Add("IF SIMULATION TIME >= 00:00:00");
                return conditions;
            }

            // Time conditions are added only when the rule covers part of the run. They are
            // offsets from the run start in hours:minutes:seconds, giving the window (start, end].
            if (firstRule.StartTime != runStartTime || firstRule.EndTime != runEndTime)
            {
                var startOffset = firstRule.StartTime - runStartTime;
                var endOffset = firstRule.EndTime - runStartTime;
                // With the rule starting 26.5 hours after the run start, this prints 26:30:00,
                // because the hours come from TotalHours and do not wrap at 24. The keyword is IF
                // when no value condition came first.
                conditions.Add($"{(conditions.Count == 0 ? "IF" : "AND")} SIMULATION TIME > {(int)startOffset.TotalHours:00}:{startOffset:mm\\:ss}");
                conditions.Add($"AND SIMULATION TIME <= {(int)endOffset.TotalHours:00}:{endOffset:mm\\:ss}");
            }

            return conditions;
        }

        /// <summary>
        /// Any entity type outside these three throws. GetActions calls this for every non-empty
        /// block before choosing a branch.
        /// </summary>
        private static string GetObjectNameForType(Type ruleEntityType)
        {
            if (ruleEntityType == typeof(Entities.SwmmWeirControlRule))
            {
                return "WEIR";
            }

            if (ruleEntityType == typeof(Entities.SwmmValveControlRule))
            {
                return "ORIFICE";
            }

            if (ruleEntityType == typeof(Entities.SwmmPumpControlRule))
            {
                return "PUMP";
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// The class of the first rule chooses the THEN line. A first rule of any other class
        /// yields no action.
        /// </summary>
        private static SwmmControlRulesResult GetActions(List<Model.Hydraulic.ControlRuleBase> controlRules,
            IReadOnlyCollection<Model.Hydraulic.Link> links, string sanitizedRuleName)
        {
            var result = new SwmmControlRulesResult();
            var firstRule = controlRules.FirstOrDefault();
            if (firstRule == null)
            {
                return result;
            }

            var entityName = GetObjectNameForType(firstRule.RuleEntityType);

            // The action names the timeseries TS_ plus the rule name and stores that same name
            // with its data source in FilesToCreate, so the two stay matched. Standard rules feed
            // the data source as they are; others are converted first.
            if (firstRule is Model.Hydraulic.GatePositionControlRule gatePositionRule)
            {
                var fileName = "TS_" + sanitizedRuleName;
                ControlRulesLineDataSource ruleEditDatasource;
                if (gatePositionRule.OriginType == Model.Hydraulic.PositionForcingRuleType.Standard)
                {
                    ruleEditDatasource = new ControlRulesLineDataSource(controlRules);
                }
                else
                {
                    var openingPercentageRules =
                        ConvertPositionRulesToOpeningPercentageRules(controlRules, links);
                    ruleEditDatasource = new ControlRulesLineDataSource(openingPercentageRules);
                }

                result.FilesToCreate.Add((fileName ?? "", ruleEditDatasource));
                result.ControlRules.Add(StringHelper.FormatInvariantCulture(
                    "THEN {0} {1} SETTING = TIMESERIES {2}",
                    new object[] { entityName, firstRule.LinkId, fileName }));
            }
            else if (firstRule is Model.Hydraulic.PumpStateControlRule)
            {
                var fileName = "TS_" + sanitizedRuleName;
                var ruleEditDatasource = new ControlRulesLineDataSource(controlRules);
                result.FilesToCreate.Add((fileName, ruleEditDatasource));
                result.ControlRules.Add(StringHelper.FormatInvariantCulture(
                    "THEN PUMP {0} SETTING = TIMESERIES {1}",
                    new object[] { firstRule.LinkId, fileName }));
            }
            else if (firstRule is Model.Hydraulic.FlowControlRule flowControlRule)
            {
                // The PID terms are written in the order proportional, integral, derivative.
                result.ControlRules.Add(StringHelper.FormatInvariantCulture(
                    "THEN {0} {1} SETTING = PID {2} {3} {4}",
                    new object[]
                    {
                        entityName, flowControlRule.LinkId, flowControlRule.Pid.Proportional,
                        flowControlRule.Pid.Integral, flowControlRule.Pid.Derivate
                    }));
            }
            else if (firstRule is Model.Hydraulic.WaterLevelControlRule waterLevelControlRule)
            {
                result.ControlRules.Add(StringHelper.FormatInvariantCulture(
                    "THEN {0} {1} SETTING = PID {2} {3} {4}",
                    new object[]
                    {
                        entityName, waterLevelControlRule.LinkId, waterLevelControlRule.Pid.Proportional,
                        waterLevelControlRule.Pid.Integral, waterLevelControlRule.Pid.Derivate
                    }));
            }

            return result;
        }

        private static string GetRuleName(Model.Hydraulic.ControlRuleBase controlRule, string samplesType, int index)
        {
            return $"{samplesType}_{controlRule.InfluxEntityRuleName}_{GetRuleName(controlRule)}_{index}" ?? "";
        }

        /// <summary>
        /// Water level rules get the label DEPTH. Other types without a case use their enum name in
        /// upper case, so FlowRegulation gives FLOWREGULATION.
        /// </summary>
        private static object GetRuleName(Model.Hydraulic.ControlRuleBase controlRule)
        {
            switch (controlRule.Type)
            {
                case Model.Hydraulic.ControlRuleType.WaterLevelRegulation:
                    return "DEPTH";
                case Model.Hydraulic.ControlRuleType.PositionRegulation:
                    if (controlRule is Model.Hydraulic.GatePositionControlRule positionControlRule &&
                        positionControlRule.OriginType == Model.Hydraulic.PositionForcingRuleType.Standard)
                    {
                        return "OPENING_PERCENTAGE";
                    }

                    return "POSITION";
            }

            return controlRule.Type.ToString().ToUpper();
        }
    }


    /// <summary>
    /// Holds one conversion's output: the rules section lines in order, and timeseries names paired
    /// with their data sources. Both lists start empty, not null, so results merge with AddRange.
    /// </summary>
    public class SwmmControlRulesResult
    {
        public List<string> ControlRules { get; set; } = new List<string>();
        public List<(string fileName, ILineDataSource datasource)> FilesToCreate { get; set; } = new();
    }
}
