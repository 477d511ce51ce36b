/*
 * Marks a rule that exposes PID settings through one read-only property.
 */
namespace FendaVia.Influx.Swmm.Entities
{
    public interface IDynamicPIDRule
    {
        SwmmPID PID { get; }
    }
}
