/*
 * Keeps simulation options as name/value pairs in one dictionary. Imported lines come in through
 * AddProperty, the Set methods overwrite or add specific keys with text formatted for the input
 * file, and GetContent turns every pair into an output line. IdentifyFlowUnit reads FLOW_UNITS
 * from the same dictionary, so it only succeeds after that key has been added.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public class Options
    {
        /// <summary>
        /// Keys are the option names as trimmed on insertion. Values are stored as objects and read
        /// back through ToString.
        /// </summary>
        private readonly Dictionary<string, object> properties;

        public Options()
        {
            this.properties = new Dictionary<string, object>();
        }

        public enum FlowUnitType
        {
            CFS,
            GPM,
            MGD,
            CMS,
            LPS,
            MLD
        }

        public FlowUnitType FlowUnit { get; set; }

        /// <summary>
        /// These are custom format strings, so they are applied with the invariant culture to keep
        /// the "/" and ":" separators.
        /// </summary>
        private const string dateFormat = "MM/dd/yyyy";

        private const string timeFormat = "HH:mm:ss";

        /// <summary>
        /// In this TimeSpan custom format, hh is the hours component (0 to 23), so the days of a
        /// step of one day or more are not written; e.g. 1 day 2 hours gives "02:00:00".
        /// </summary>
        private const string reportTimeFormat = "hh\\:mm\\:ss";

        public void SetSimulationDates(DateTime startTime, DateTime endTime)
        {
            // The report start is set equal to the simulation start.
            this.SetProperty("START_DATE", startTime.ToString(dateFormat, CultureInfo.InvariantCulture));
            this.SetProperty("START_TIME", startTime.ToString(timeFormat, CultureInfo.InvariantCulture));
            this.SetProperty("REPORT_START_DATE", startTime.ToString(dateFormat, CultureInfo.InvariantCulture));
            this.SetProperty("REPORT_START_TIME", startTime.ToString(timeFormat, CultureInfo.InvariantCulture));
            this.SetProperty("END_DATE", endTime.ToString(dateFormat, CultureInfo.InvariantCulture));
            this.SetProperty("END_TIME", endTime.ToString(timeFormat, CultureInfo.InvariantCulture));
        }

        public void SetReportStep(TimeSpan step)
        {
            this.SetProperty("REPORT_STEP", step.ToString(reportTimeFormat));
        }

        public void SetDryStep(TimeSpan step)
        {
            this.SetProperty("DRY_STEP", step.ToString(reportTimeFormat));
        }

        public void SetWetStep(TimeSpan step)
        {
            this.SetProperty("WET_STEP", step.ToString(reportTimeFormat));
        }

        public void SetRoutingStep(double step)
        {
            this.SetProperty("ROUTING_STEP", step.ToString(CultureInfo.InvariantCulture));
        }

        public void SetDryDays(double value)
        {
            this.SetProperty("DRY_DAYS", value.ToString(CultureInfo.InvariantCulture));
        }

        public string[] GetContent()
        {
            // Produces one line per key, in the dictionary's enumeration order.
            return this.properties.Keys.Select(u => SwmmParser.FormatParameters(u, this.properties[u])).ToArray();
        }

        public void IdentifyFlowUnit()
        {
            // A missing key and a name that is not an exact, case-sensitive FlowUnitType member
            // (e.g. "cfs") both reach the catch and are rethrown with the resource message and the
            // original error as inner exception.
            try
            {
                var value = this.properties["FLOW_UNITS"].ToString();
                this.FlowUnit = (FlowUnitType)Enum.Parse(typeof(FlowUnitType), value);
            }
            catch (Exception ex)
            {
                throw new ArgumentNullException(ProjectResources.NoFlowUnitFoundImport, ex);
            }
        }

        public void AddProperty(string name, string value)
        {
            // Dictionary.Add throws ArgumentException when the trimmed name is already present, so
            // a name that may repeat must go through the Set methods.
            this.properties.Add(name.Trim(), value.Trim());
        }

        private void SetProperty(string key, string value)
        {
            // Adds through AddProperty, so the value is trimmed, or replaces the existing value in
            // place.
            if (!this.properties.ContainsKey(key))
            {
                this.AddProperty(key, value);
            }
            else
            {
                this.properties[key] = value;
            }
        }

        public void RemoveProperty(string key)
        {
            if (this.properties.ContainsKey(key))
            {
                this.properties.Remove(key);
            }
        }

        public string GetProperty(string key)
        {
            if (this.properties.ContainsKey(key))
            {
                return this.properties[key].ToString();
            }
            return String.Empty;
        }
    }
}
