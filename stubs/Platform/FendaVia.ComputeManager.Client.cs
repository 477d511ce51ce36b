// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.ComputeManager.Client.
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.ComputeManager.Client;

/// <summary>
/// Tells whether points lie inside a polygon (longitude as x, latitude as y).
/// </summary>
public class PolygonDetection
{
    private readonly Location[] vertices;

    /// <summary>
    /// Initializes a new instance of the <see cref="PolygonDetection"/> class for the polygon with the given vertices, in order.
    /// </summary>
    public PolygonDetection(IEnumerable<Location> vertices)
    {
        ArgumentNullException.ThrowIfNull(vertices);
        this.vertices = vertices.ToArray();
    }

    /// <summary>
    /// Tells whether <paramref name="point"/> lies inside the polygon (even-odd rule; a polygon of fewer than three
    /// vertices contains no point).
    /// </summary>
    public bool IsPointInPolygon(Location point)
    {
        if (point == null || vertices.Length < 3)
        {
            return false;
        }

        var inside = false;
        for (int i = 0, j = vertices.Length - 1; i < vertices.Length; j = i++)
        {
            var a = vertices[i];
            var b = vertices[j];
            if ((a.Latitude > point.Latitude) != (b.Latitude > point.Latitude)
                && point.Longitude < ((b.Longitude - a.Longitude) * (point.Latitude - a.Latitude) / (b.Latitude - a.Latitude)) + a.Longitude)
            {
                inside = !inside;
            }
        }

        return inside;
    }
}
