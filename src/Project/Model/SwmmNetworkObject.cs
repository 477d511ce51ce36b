namespace FendaVia.Influx.Swmm.Project.Model;

/// <summary>
/// Base for network elements that also carry hotstart values and pollutant concentrations.
/// </summary>
public abstract class SwmmNetworkObject : SwmmObject
{
    #region Parameters

    public double LateralFlowHotstart { get; set; }

    // Used for linking with previous simulation, added to the "previous simulation" state
    public double InitialDepthHotstart { get; set; }

    /// <summary>
    /// Only this assembly may set the array; outside code can still change its items.
    /// </summary>
    public double[] Pollutants { get; internal set; }
    #endregion
}
