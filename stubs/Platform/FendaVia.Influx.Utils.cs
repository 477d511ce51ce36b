// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.Utils.
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution.TasksManagement;

namespace FendaVia.Influx.Utils;

/// <summary>
/// Converts values between unit systems.
/// </summary>
public static class StandardUnitsConverter
{
    /// <summary>
    /// Length of one foot in meters.
    /// </summary>
    private const double MetersPerFoot = 0.3048;

    /// <summary>
    /// Converts a length in feet to meters.
    /// </summary>
    public static double FeetToMeters(double feet)
    {
        return feet * MetersPerFoot;
    }

    /// <summary>
    /// Converts a length in meters to feet.
    /// </summary>
    public static double MetersToFeet(double meters)
    {
        return meters / MetersPerFoot;
    }
}
