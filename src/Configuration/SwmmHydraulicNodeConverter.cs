/*
 * Adapts the generic SWMM object converter to node types by adding coordinate handling on top of
 * the base comparison. The SWMM node's longitude and latitude are copied onto the entity's X and
 * Y. A WGS location is then derived from those values through the injected projection and kept in
 * step on the entity. The returned flag merges every one of these changes, so the caller knows
 * whether the entity needs an update.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Project;
using FendaVia.Influx.Swmm.Project.Model;

namespace FendaVia.Influx.Swmm.Configuration
{
    internal class SwmmHydraulicNodeConverter<TSwmmNode, TInfluxNode> :
        SwmmHydraulicObjectConverter<TSwmmNode, TInfluxNode>
        where TSwmmNode : Node
        where TInfluxNode : NodeSwmm
    {
        /// <summary>
        /// Converts the entity's projected X/Y into a WGS location.
        /// </summary>
        private readonly ProjectionSystem projection;

        /// <summary>
        ///     Inizializza una nuova istanza di <see cref="SwmmHydraulicConverter" />.
        /// </summary>
        /// <param name="model">Il modello generato dall'elaborazione Swmm.</param>
        /// <param name="project">Il progetto da cui generare il modello hydraulic.</param>
        /// <param name="projection">Il sistema di proiezione delle coordinate dei nodi.</param>
        protected SwmmHydraulicNodeConverter(SwmmHydraulicModel model, SwmmProject project,
            ProjectionSystem projection) : base(model, project)
        {
            this.projection = projection;
        }

        /// <summary>
        ///     Inizializza una nuova istanza di <see cref="SwmmHydraulicConverter" />.
        /// </summary>
        public static SwmmHydraulicNodeConverter<TSwmmNode, TInfluxNode> Create(SwmmHydraulicModel model,
            SwmmProject project, ProjectionSystem projection)
        {
            return new SwmmHydraulicNodeConverter<TSwmmNode, TInfluxNode>(model, project, projection);
        }

        /// <inheritdoc/>
        public override bool ProcessEntity(IConfigurationImportContext context, TSwmmNode swmm, TInfluxNode entity)
        {
            // The base result is kept so that changes it reports are not lost when only
            // coordinates stay equal.
            var changed = base.ProcessEntity(context, swmm, entity);

            // Longitude maps to X and latitude to Y.
            if (entity.CoordinateX != swmm.Coordinates.Longitude || entity.CoordinateY != swmm.Coordinates.Latitude)
            {
                entity.CoordinateX = swmm.Coordinates.Longitude;
                entity.CoordinateY = swmm.Coordinates.Latitude;
                changed = true;
            }

            // This runs after the copy above, so it converts the just-updated X/Y rather than
            // stale ones.
            var wgsCoords = this.projection.ConvertToWgs(entity.CoordinateX, entity.CoordinateY);
            if (entity.Location == null || (entity.Location.Latitude != wgsCoords.Latitude || entity.Location.Longitude != wgsCoords.Longitude))
            {
                // A missing location takes the converted object as is; an existing one is updated
                // in place.
                if (entity.Location == null)
                {
                    entity.Location = wgsCoords;
                }
                else
                {
                    entity.Location.Latitude = wgsCoords.Latitude;
                    entity.Location.Longitude = wgsCoords.Longitude;
                }

                changed = true;
            }

            return changed;
        }
    }
}
