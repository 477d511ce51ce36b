namespace FendaVia.Influx.Swmm.Execution
{
    using System;
    using FendaVia.Influx.Model.Hydraulic.Execution;

    /// <summary>
    /// SwmmModelRunStartInfo
    /// </summary>
    public class SwmmModelRunStartInfo : HydraulicModelRunStartInfo
    {
        /// <summary>
        /// Gets or sets the type of the run.
        /// </summary>
        /// <value>
        /// The type of the run.
        /// </value>
        public SwmmRunType RunType { get; set; }

        /// <summary>
        /// Gets or sets the maximum initialization period.
        /// </summary>
        /// <value>
        /// The maximum initialization period.
        /// </value>
        public TimeSpan MaximumInitializationperiod { get; set; }

        /// <summary>
        /// Gets or sets the previous run time of forecast.
        /// </summary>
        /// <value>
        /// The previous run time of forecast.
        /// </value>
        public DateTime? PreviousRunTimeOfForecast { get; set; }

        /// <inheritdoc />
        public override DateTime StartTime
        {
            get
            {
                // Observation runs start where the previous run's forecast time was, or reach back
                // by the maximum initialization period when there is none; forecast runs start at
                // the time of forecast. Example: forecast time 12:00 with a 6 h initialization and
                // no previous run gives a start of 06:00.
                return this.RunType == SwmmRunType.Observation ? this.PreviousRunTimeOfForecast ?? this.TimeOfForecast.Subtract(this.MaximumInitializationperiod) : this.TimeOfForecast;
            }
        }

        /// <inheritdoc />
        public override DateTime EndTime
        {
            get
            {
                // Observation runs end at the time of forecast and forecast runs end one forecast
                // period later, so 12:00 with a 3 h forecast ends at 15:00.
                return this.RunType == SwmmRunType.Observation ? this.TimeOfForecast : this.TimeOfForecast.Add(this.Forecast);
            }
        }
    }
}
