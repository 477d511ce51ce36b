// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.Hydraulic.Entities.TimeSeries.

namespace FendaVia.Influx.Hydraulic.Entities.TimeSeries;

/// <summary>
/// Standard physical quantities of hydraulic series; the member name is the quantity mnemonic.
/// </summary>
public enum StandardQuantities
{
    /// <summary>
    /// Density.
    /// </summary>
    DENSITY,

    /// <summary>
    /// Flow rate.
    /// </summary>
    FLOW_RATE,

    /// <summary>
    /// Free surface elevation.
    /// </summary>
    FREE_SURFACE_ELEVATION,

    /// <summary>
    /// Concentration of any substance.
    /// </summary>
    GENERIC_CONCENTRATION,

    /// <summary>
    /// Kinematic viscosity.
    /// </summary>
    KINEMATIC_VISCOSITY,

    /// <summary>
    /// Rainfall intensity.
    /// </summary>
    RAINFALL_INTENSITY,

    /// <summary>
    /// Stored volume.
    /// </summary>
    STORED_VOLUME,
}
