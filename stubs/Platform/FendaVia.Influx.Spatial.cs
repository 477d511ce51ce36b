// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.Spatial.
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace FendaVia.Influx.Spatial;

/// <summary>
/// The projected coordinate system of a model, defined by its EPSG code (<see cref="EpsgCode"/>). A system without one
/// takes its coordinates as WGS 84 longitude (x) and latitude (y) already.
/// </summary>
public class ProjectionSystem : InfluxEntity
{
    /// <summary>
    /// Gets or sets the EPSG code of the coordinate system: 4326 (WGS 84), 3857 (Web Mercator) or a WGS 84 UTM zone
    /// (32601 to 32660 north, 32701 to 32760 south).
    /// </summary>
    public int? EpsgCode { get; set; }

    /// <summary>
    /// Converts projected coordinates to a WGS 84 location.
    /// </summary>
    /// <param name="x">The x (easting) coordinate.</param>
    /// <param name="y">The y (northing) coordinate.</param>
    public Location ConvertToWgs(double x, double y)
    {
        var coordinateSystem = GetCoordinateSystem();
        if (coordinateSystem == null)
        {
            return new Location(y, x);
        }

        var transformation = new CoordinateTransformationFactory().CreateFromCoordinateSystems(coordinateSystem, GeographicCoordinateSystem.WGS84);
        var (longitude, latitude) = transformation.MathTransform.Transform(x, y);
        return new Location(latitude, longitude);
    }

    private CoordinateSystem GetCoordinateSystem()
    {
        return EpsgCode switch
        {
            null => null,
            4326 => GeographicCoordinateSystem.WGS84,
            3857 => ProjectedCoordinateSystem.WebMercator,
            >= 32601 and <= 32660 => ProjectedCoordinateSystem.WGS84_UTM(EpsgCode.Value - 32600, true),
            >= 32701 and <= 32760 => ProjectedCoordinateSystem.WGS84_UTM(EpsgCode.Value - 32700, false),
            _ => throw new NotSupportedException(StringHelper.FormatInvariantCulture("The coordinate system EPSG:{0} is not supported.", EpsgCode)),
        };
    }
}

/// <summary>
/// Values on the cells of a grid, indexed by column and row; a cell without value holds <see cref="double.NaN"/>.
/// </summary>
public class SpatialField
{
    private readonly double[,] values;

    /// <summary>
    /// Initializes a new instance of the <see cref="SpatialField"/> class with every cell without value.
    /// </summary>
    public SpatialField(int columns, int rows)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(columns);
        ArgumentOutOfRangeException.ThrowIfNegative(rows);

        Columns = columns;
        Rows = rows;
        values = new double[columns, rows];
        for (var column = 0; column < columns; column++)
        {
            for (var row = 0; row < rows; row++)
            {
                values[column, row] = double.NaN;
            }
        }
    }

    /// <summary>
    /// Gets the number of columns.
    /// </summary>
    public int Columns { get; }

    /// <summary>
    /// Gets the number of rows.
    /// </summary>
    public int Rows { get; }

    /// <summary>
    /// Gets or sets the value of a cell.
    /// </summary>
    public double this[int column, int row]
    {
        get => values[column, row];
        set => values[column, row] = value;
    }
}

/// <summary>
/// A grid of cells laid on the map, each cell a polygon.
/// </summary>
public class SpatialGridInflux
{
    /// <summary>
    /// Gets or sets the number of columns.
    /// </summary>
    public int Columns { get; set; }

    /// <summary>
    /// Gets or sets the number of rows.
    /// </summary>
    public int Rows { get; set; }

    /// <summary>
    /// Gets or sets the cells.
    /// </summary>
    public SpatialGridCell[] Cells { get; set; } = Array.Empty<SpatialGridCell>();
}

/// <summary>
/// A cell of a <see cref="SpatialGridInflux"/>.
/// </summary>
public class SpatialGridCell
{
    /// <summary>
    /// Gets or sets the column index.
    /// </summary>
    public int Column { get; set; }

    /// <summary>
    /// Gets or sets the row index.
    /// </summary>
    public int Row { get; set; }

    /// <summary>
    /// Gets or sets the vertices of the cell polygon, in order.
    /// </summary>
    public Location[] Vertices { get; set; } = Array.Empty<Location>();
}
