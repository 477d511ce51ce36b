using System;
using FendaVia.Influx.Swmm.Project;

namespace FendaVia.Influx.Swmm
{
    /// <summary>
    /// Converts epa swmm flow units enumeration
    /// </summary>
    internal static class FlowUnitTypeConverter
    {
        /// <summary>
        /// Gets conversion factor according to epa swmm specifications
        /// </summary>
        /// <param name="flowUnit">the flow unit</param>
        /// <returns>the conversion factor using cfs as base</returns>
        internal static double GetConversion(this FlowUnitType flowUnit)
        {
            // Factors are per one cubic foot per second; for example 2 cfs is 2 * 28.3168 =
            // 56.6336 LPS. Any unlisted unit throws rather than returning a default.
            return flowUnit switch
            {
                FlowUnitType.CFS => 1,
                FlowUnitType.GPM => 448.831,
                FlowUnitType.MGD => 0.64632,
                FlowUnitType.CMS => 0.02832,
                FlowUnitType.LPS => 28.3168,
                FlowUnitType.MLD => 2.4466,
                _ => throw new InvalidOperationException(ProjectResources.NoFlowUnitfound_Hotstart),
            };
        }
    }
}
