/*
 * Writes the WATER_TEMP line naming the fixed WATER_TEMPERATURE series, tab-separated.
 */
namespace FendaVia.Influx.Swmm.Project.Model;

using FendaVia.Em2s;

public class WaterTemperature
{
    public const string SeriesName = "WATER_TEMPERATURE";

    public string ToString() => StringHelper.FormatInvariantCulture("WATER_TEMP\t{0}", SeriesName);
}
