/*
 * Passes depth and flow unchanged to HotStartElement, adding no members.
 */
namespace FendaVia.Influx.Swmm.Project;

internal class HotStartNode(double depth, double flow) : HotStartElement(depth, flow)
{
}
