namespace FendaVia.Influx.Swmm.Project.Model;

using FendaVia.Em2s;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class Curve : BaseSerie
{
    #region Constructors

    public Curve()
    {
        this.PatternData = new List<double[]>();
    }

    /// <summary>
    /// Each line is one point of the same curve; the curve type is taken from the first line only.
    /// </summary>
    public Curve(List<ProjectLine> lines)
        : this()
    {
        var firstLine = lines.FirstOrDefault();
        // With an empty list the curve keeps a null name and the first enum value, STORAGE, and
        // holds no points.
        if (firstLine != null)
        {
            this.NameId = firstLine.Name;
            this.Type = ParseCurve(firstLine.Properties[0]);
        }

        foreach (var curveprop in lines)
        {
            var xdata = string.Empty;
            var ydata = string.Empty;
            // Two properties mean a continuation line holding x and y; more mean the first line,
            // where the type comes before x and y.
            if (curveprop.Properties.Count == 2)
            {
                xdata = curveprop.Properties[0];
                ydata = curveprop.Properties[1];
            }
            else if (curveprop.Properties.Count > 2)
            {
                xdata = curveprop.Properties[1];
                ydata = curveprop.Properties[2];
            }

            // A line with fewer than two properties leaves both values empty, so parsing fails
            // with the format error message.
            this.PatternData.Add(new double[] { SwmmParser.ParseDouble(xdata, ProjectResources.FormatErrorOnDoubleParse), SwmmParser.ParseDouble(ydata, ProjectResources.FormatErrorOnDoubleParse) });
        }
    }
    #endregion

    public override string TagName { get { return "CURVES"; } }

    public override string Name
    {
        get
        {
            return this.NameId;
        }

        set
        {
            this.NameId = value;
        }
    }

    public CurveType Type { get; set; }

    public List<double[]> PatternData { get; set; }

    /// <summary>
    /// Writes one line per point and repeats the type only on the first, matching the layout the
    /// constructor reads.
    /// </summary>
    public string[] GetCurveDataAsArray()
    {
        var first = true;
        var curveType = this.Type.ToString().ToUpper();
        var result = new List<string>();
        foreach (var d in this.PatternData)
        {
            if (first)
            {
                result.Add(SwmmParser.FormatParameters(new object[] { this.NameId, curveType, d[0].ToString(CultureInfo.InvariantCulture), d[1].ToString(CultureInfo.InvariantCulture) }));
                first = false;
            }
            else
            {
                result.Add(SwmmParser.FormatParameters(new object[] { this.NameId, d[0].ToString(CultureInfo.InvariantCulture), d[1].ToString(CultureInfo.InvariantCulture) }));
            }
        }

        return result.ToArray();
    }

    /*STORAGE - storage functional relation between depth and surface area.
DIVIDER - flow diverted out of a channel as a function of channel flow.
DIVERSION - flow diverted out of a channel as a function of inflow.
TIDAL - tidal height as a function of time.
PUMP1 - flow rate provided by a Type 1 pump as a function of head.
PUMP2 - flow provided by a Type 2 pump as a function of wet well volume.
PUMP3 - flow provided by a Type 3 pump as a function of water depth above the pump.
PUMP4 - flow provided by a Type 4 pump as a function of water depth above the pump.
CONTROL - modification to a link’s control setting (not currently used).
SHAPE - storage curve for a LID unit that is a rain barrel, bio-retention cell, or rain garden.
RATING - for a regulator weir, maximum height of the water surface behind the weir (in feet or meters) versus outlet height.*/
    internal static CurveType ParseCurve(string input)
    {
        // Matching ignores case; any other word throws NotSupportedException.
        switch (input.ToUpper())
        {
            case "STORAGE":
                return Curve.CurveType.STORAGE;

            case "DIVIDER":
                return Curve.CurveType.DIVIDER;

            case "DIVERSION":
                return Curve.CurveType.DIVERSION;

            case "TIDAL":
                return Curve.CurveType.TIDAL;

            case "PUMP1":
                return Curve.CurveType.PUMP1;

            case "PUMP2":
                return Curve.CurveType.PUMP2;

            case "PUMP3":
                return Curve.CurveType.PUMP3;

            case "PUMP4":
                return Curve.CurveType.PUMP4;

            case "CONTROL":
                return Curve.CurveType.CONTROL;

            case "SHAPE":
                return Curve.CurveType.SHAPE;

            case "RATING":
                return Curve.CurveType.RATING;

            default:
                throw new NotSupportedException(StringHelper.FormatInvariantCulture(ProjectResources.CurveTypeNotSupported, input));
        }
    }

    public enum CurveType
    {
        STORAGE,
        DIVIDER,
        DIVERSION,
        TIDAL,
        PUMP1,
        PUMP2,
        PUMP3,
        PUMP4,
        CONTROL,
        SHAPE,
        RATING
    }
}
