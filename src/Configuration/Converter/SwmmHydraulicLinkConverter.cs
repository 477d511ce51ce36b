using System;
using System.Globalization;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Project;
using FendaVia.Influx.Swmm.Project.Model;
using Conduit = FendaVia.Influx.Swmm.Entities.Conduit;
using Orifice = FendaVia.Influx.Swmm.Entities.Orifice;
using XSection = FendaVia.Influx.Swmm.Entities.XSection;

namespace FendaVia.Influx.Swmm.Configuration.Converter
{
    /// <summary>
    /// Convertisseur d'objet link or SWMM - version hydraulic
    /// </summary>
    /// <typeparam name="TSwmmLink">Type de lien SWMM source</typeparam>
    /// <typeparam name="TInfluxLink">Type de lien Influx cible</typeparam>
    internal class SwmmHydraulicLinkConverter<TSwmmLink, TInfluxLink> : SwmmHydraulicObjectConverter<TSwmmLink, TInfluxLink>
        where TSwmmLink : Link
        where TInfluxLink : LinkSwmm
    {
        protected SwmmHydraulicLinkConverter(SwmmHydraulicModel model, SwmmProject project)
            : base(model, project)
        {
        }

        /// <summary>
        /// Gets or sets the unique identifier mmd
        /// </summary>
        [ConfigurationPersistable]
        public string UniqueIdentifier { get; set; }

        /// <summary>
        /// Create instance d'convertisseur
        /// </summary>
        /// <param name="model">model influx</param>
        /// <param name="project">SWMM projet</param>
        /// <returns>Instance <see cref="SwmmHydraulicLinkConverter{TSwmmLink,TInfluxLink}" /></returns>
        public new static SwmmHydraulicLinkConverter<TSwmmLink, TInfluxLink> Create(SwmmHydraulicModel model, SwmmProject project)
        {
            return new SwmmHydraulicLinkConverter<TSwmmLink, TInfluxLink>(model, project);
        }

        /// <summary>
        /// Mise à jour de l'entité <see cref="TInfluxLink" />
        /// </summary>
        /// <param name="context">Contexte d'import</param>
        /// <param name="swmm">Entité conduit SWMM source</param>
        /// <param name="entity">Entité conduit Influx cible</param>
        /// <returns>Flag de modification</returns>
        public override bool ProcessEntity(IConfigurationImportContext context, TSwmmLink swmm, TInfluxLink entity)
        {
            // Recherche des noeuds avals et amont
            var inletNode = GetRelatedNode(context.AllEntities, swmm.InletNodeName);
            var outletNode = GetRelatedNode(context.AllEntities, swmm.OutletNodeName);
            // The cross-section is looked up by the link's own name. When none is found, the link
            // keeps its current section.
            var xSection = GetSection(context.AllEntities, swmm.NameId);

            var changed = false;

            // Mise à jour des nodes
            if (entity.DownstreamNode == null || entity.DownstreamNode.Id != outletNode.Id)
            {
                entity.DownstreamNode = outletNode;
                changed = true;
            }

            // Mise à jour des nodes
            if (entity.UpstreamNode == null || entity.UpstreamNode.Id != inletNode.Id)
            {
                entity.UpstreamNode = inletNode;
                changed = true;
            }

            // Mise à jour de la section
            if ((entity is Conduit) && xSection != null)
            {
                var conduit = entity as Conduit;
                if (conduit.Section == null || conduit.Section.Id != xSection.Id)
                {
                    conduit.Section = xSection;
                    changed = true;
                }
            }

            // Mise à jour de la section
            if ((entity is Orifice) && xSection != null)
            {
                var orifice = entity as Orifice;
                if (orifice.Section == null || orifice.Section.Id != xSection.Id)
                {
                    orifice.Section = xSection;
                    changed = true;
                }
            }

            // Mise à jour de la section
            if ((entity is SwmmWeir) && xSection != null)
            {
                var weir = entity as SwmmWeir;
                if (weir.Section == null || weir.Section.Id != xSection.Id)
                {
                    weir.Section = xSection;
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Recherche du noeuds avec le nom fourni
        /// </summary>
        /// <param name="repository">Repository où effectué la recherche</param>
        /// <param name="nodeId">Nom de l'élément</param>
        /// <returns>Element recherché</returns>
        protected NetworkNode GetRelatedNode(EntityBase[] repository, string nodeId)
        {
            // SingleOrDefault throws when two nodes of this model share a name.
            var result =
                repository.OfType<NetworkNode>()
                    .Where(e => e.Parent != null && e.Parent.Id == this.Model.Id).Where(e => e.Name == nodeId)
                    .SingleOrDefault();

            if (result != null)
            {
                return result;
            }

            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, SwmmResources.NotFoundNode, nodeId));
        }

        /// <summary>
        /// Recherche de la section avec le nom fourni
        /// </summary>
        /// <param name="repository">Repository où effectuer la recherche</param>
        /// <param name="shapeId">Nom de la section</param>
        /// <returns>Section trouvée ou null</returns>
        protected XSection GetSection(EntityBase[] repository, string shapeId)
        {
            // SingleOrDefault throws when two sections of this model share a name. When there is
            // no match, the method returns null.
            var result =
                repository.OfType<XSection>()
                    .Where(e => e.Parent != null && e.Parent.Id == this.Model.Id).Where(e => e.Name == shapeId)
                    .SingleOrDefault();

            if (result != null)
            {
                return result;
            }

            return null;
        }
    }
}
