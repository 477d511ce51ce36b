/*
 * Lists two infiltration modes; with no explicit values, HORTON is 0 and CURVE_NUMBER is 1.
 */
namespace FendaVia.Influx.Swmm.Project.Model
{
    public enum InfiltrationMode
    {
        HORTON,
        CURVE_NUMBER
    }
}
