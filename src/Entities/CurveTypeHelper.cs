using System;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Contains method to handle curve types.
    /// </summary>
    public static class CurveTypeHelper
    {
        /// <summary>
        /// Method to convert an Influx curve type to a Swmm curve type.
        /// </summary>
        /// <param name="influxCurveType">The Influx curve type to convert.</param>
        /// <returns>A Swmm curve type.</returns>
        /// <exception cref="System.NotSupportedException">Thrown if the curve type is not supported.</exception>
        public static FendaVia.Influx.Swmm.Project.Model.Curve.CurveType ConvertToSwmm(Entities.CurveType influxCurveType)
        {
            // This maps each member to the engine member of the same name. Any member without a
            // case, including one added to the enum later, throws NotSupportedException.
            switch (influxCurveType)
            {
                case Entities.CurveType.CONTROL:
                    return FendaVia.Influx.Swmm.Project.Model.Curve.CurveType.CONTROL;
                case Entities.CurveType.DIVERSION:
                    return FendaVia.Influx.Swmm.Project.Model.Curve.CurveType.DIVERSION;
                case Entities.CurveType.DIVIDER:
                    return FendaVia.Influx.Swmm.Project.Model.Curve.CurveType.DIVIDER;
                case Entities.CurveType.PUMP1:
                    return FendaVia.Influx.Swmm.Project.Model.Curve.CurveType.PUMP1;
                case Entities.CurveType.PUMP2:
                    return FendaVia.Influx.Swmm.Project.Model.Curve.CurveType.PUMP2;
                case Entities.CurveType.PUMP3:
                    return FendaVia.Influx.Swmm.Project.Model.Curve.CurveType.PUMP3;
                case Entities.CurveType.PUMP4:
                    return FendaVia.Influx.Swmm.Project.Model.Curve.CurveType.PUMP4;
                case Entities.CurveType.RATING:
                    return FendaVia.Influx.Swmm.Project.Model.Curve.CurveType.RATING;
                case Entities.CurveType.SHAPE:
                    return FendaVia.Influx.Swmm.Project.Model.Curve.CurveType.SHAPE;
                case Entities.CurveType.STORAGE:
                    return FendaVia.Influx.Swmm.Project.Model.Curve.CurveType.STORAGE;
                case Entities.CurveType.TIDAL:
                    return FendaVia.Influx.Swmm.Project.Model.Curve.CurveType.TIDAL;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
