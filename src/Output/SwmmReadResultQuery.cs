namespace FendaVia.Influx.Swmm.Output
{
    using FendaVia.Influx.Model.Hydraulic;

    /// <summary>
    /// Query for reading the results of one SWMM run: the run directory, the time window, the model
    /// and the requested elements, plus whether hydraulic routing was skipped.
    /// </summary>
    public class SwmmReadResultQuery : HydraulicReadResultQuery
    {
        /// <summary>
        /// Gets or sets a value indicating whether the run ignored hydraulic routing, in which case
        /// only subcatchment results are read.
        /// </summary>
        public bool IgnoreHydraulicRouting { get; set; }
    }
}
