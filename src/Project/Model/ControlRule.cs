namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// One rule of the [CONTROLS] section, kept as its text lines.
    /// </summary>
    public class ControlRule : SwmmObject
    {
        /// <summary>
        /// The lines are kept as given, header included. When the first line is "RULE name", the
        /// name becomes the NameId; without that header the NameId stays null.
        /// </summary>
        public ControlRule(List<string> conditions)
        {
            this.Conditions = conditions;
            var header = conditions.FirstOrDefault();
            if (header != null && header.StartsWith("RULE", StringComparison.InvariantCultureIgnoreCase))
            {
                this.NameId = new ProjectLine(header).Properties.FirstOrDefault();
            }
        }

        /// <summary>
        /// The rule's lines in file order, starting with the RULE line.
        /// </summary>
        public List<string> Conditions { get; private set; }

        /// <summary>
        /// Group the rule is written under.
        /// </summary>
        public ControlRuleType RuleType { get; set; }

        /// <summary>
        /// Position of the rule within its group when written.
        /// </summary>
        public int OrderPosition { get; set; }

        /// <summary>
        /// The rule groups marked by the ;;###RULE tags of the [CONTROLS] section.
        /// </summary>
        public enum ControlRuleType
        {
            Pump,
            Local,
            Dynamic
        }
    }
}
