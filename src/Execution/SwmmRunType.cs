/*
 * Two run kinds; explicit values pin Observation to 0 and Forecast to 1.
 */
namespace FendaVia.Influx.Swmm.Execution
{
    public enum SwmmRunType
    {
        Observation = 0,
        Forecast = 1
    }
}
