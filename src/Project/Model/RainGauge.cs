/*
 * Parses a rain-gauge line into a rainfall form, a recording interval, a correction factor and a
 * data source, and writes it back. The source type decides the tail of the line. A TIMESERIES
 * gauge has one more value, the time-series name. A FILE gauge has three more: file name, station
 * and units. The enum parsers and ToString use the same upper-case names, so a parsed line
 * round-trips apart from any seconds in the interval.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using FendaVia.Em2s;

    public class RainGauge : SwmmObject
    {
        public enum RainfallForm
        {
            INTENSITY,
            VOLUME,
            CUMULATIVE
        }

        public enum RainfallDataType
        {
            TIMESERIES,
            FILE,
        }

        public RainGauge()
        {

        }

        public RainGauge(ProjectLine line)
            : this()
        {
            this.NameId = line.Name;
            this.Form = ParseRainfallForm(line.Properties[0]);
            // Hours and minutes, with hours past 23 as ToString writes them, or decimal hours.
            var interval = line.Properties[1].Split(':');
            // Example: "1:30" gives 1 hour plus 30 minutes, and "0.25" has no colon, so it gives
            // 15 minutes; a third part adds seconds.
            var time = TimeSpan.FromHours(SwmmParser.ParseDouble(interval[0], ProjectResources.FormatErrorOnDoubleParse));
            if (interval.Length > 1)
                time += TimeSpan.FromMinutes(SwmmParser.ParseDouble(interval[1], ProjectResources.FormatErrorOnDoubleParse));
            if (interval.Length > 2)
                time += TimeSpan.FromSeconds(SwmmParser.ParseDouble(interval[2], ProjectResources.FormatErrorOnDoubleParse));
            this.Interval = time;
            this.SCF = SwmmParser.ParseDouble(line.Properties[2], ProjectResources.FormatErrorOnDoubleParse);
            this.RainfallType = ParseRainfallDataType(line.Properties[3]);
            // Only the fields of the chosen source are filled; the others stay null.
            if (this.RainfallType == RainfallDataType.TIMESERIES)
            {
                this.TSName = line.Properties[4];
            }
            else if (this.RainfallType == RainfallDataType.FILE)
            {
                this.FileName = line.Properties[4];
                this.StationName = line.Properties[5];
                this.Units = line.Properties[6];
            }
        }

        public RainfallForm Form { get; set; }

        public TimeSpan Interval { get; set; }

        public double SCF { get; set; }

        public RainfallDataType RainfallType { get; set; }

        public string TSName { get; set; }

        public string FileName { get; set; }

        public string StationName { get; set; }

        public string Units { get; set; }

        public override string ToString()
        {
            var output = new List<object>();
            output.Add(this.NameId);
            output.Add(this.Form.ToString());
            // Whole hours come from TotalHours, so days are folded in, and {1:mm} adds the minutes
            // component; e.g. 25 h 15 min gives "25:15". Seconds are not written.
            output.Add(string.Format("{0}:{1:mm}", Math.Truncate(this.Interval.TotalHours), this.Interval));
            output.Add(this.SCF.ToString(CultureInfo.InvariantCulture));
            output.Add(this.RainfallType.ToString());

            if (this.RainfallType == RainfallDataType.TIMESERIES)
            {
                output.Add(this.TSName);
            }
            else if (this.RainfallType == RainfallDataType.FILE)
            {
                output.Add(this.FileName);
                output.Add(this.StationName);
                output.Add(this.Units);
            }

            return SwmmParser.FormatParameters(output.ToArray());
        }

        internal static RainfallForm ParseRainfallForm(string input)
        {
            // ToUpper makes the match case-insensitive, so "intensity" gives INTENSITY. An unknown
            // form throws NotSupportedException naming the input.
            switch (input.ToUpper())
            {
                case "INTENSITY":
                    return RainfallForm.INTENSITY;

                case "VOLUME":
                    return RainfallForm.VOLUME;

                case "CUMULATIVE":
                    return RainfallForm.CUMULATIVE;

                default:
                    throw new NotSupportedException(StringHelper.FormatInvariantCulture(ProjectResources.StorageTypeNotSupported, input));
            }
        }

        internal static RainfallDataType ParseRainfallDataType(string input)
        {
            // Uses the same case-insensitive match for the data source; anything other than FILE
            // or TIMESERIES throws.
            switch (input.ToUpper())
            {
                case "FILE":
                    return RainfallDataType.FILE;

                case "TIMESERIES":
                    return RainfallDataType.TIMESERIES;

                default:
                    throw new NotSupportedException(StringHelper.FormatInvariantCulture(ProjectResources.StorageTypeNotSupported, input));
            }
        }
    }
}
