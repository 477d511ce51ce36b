/*
 * Adds SWMM results to a hierarchy. A single labelled group node collects one entity node per
 * hydraulic model, holding that model's link and node entities that have results, and one per
 * hydrologic model, holding its model outputs. Children are matched to a model by parent id, so
 * entities without a parent are left out. The group is attached under the standard models node
 * only when it has children.
 */
using System.Linq;

using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Swmm.Entities;

namespace FendaVia.Influx.Swmm.Execution
{
    public class HierarchyBuilder : IHierarchyBuilderExtender
    {
        private readonly IEntityStore store;

        public HierarchyBuilder(IEntityStore store)
        {
            this.store = store;
        }

        public void Extend(FendaVia.Influx.Hierarchies.Hierarchy hierarchy)
        {
            ValidationHelper.IsNotNull(hierarchy, null);

            var resultNode = new HierarchyNode(LocalizableString.FromString(SwmmResources.Swmm));

            // Each entity set is read from the store once and then filtered per model. Where is
            // deferred, so the filtering runs when the sequence is enumerated.
            var nodeSwmms = store.GetEntities<NodeSwmm>();
            var linkSwmms = store.GetEntities<LinkSwmm>();
            var outputs = store.GetEntities<HydrologyModelOutput>();
            foreach (var model in store.GetEntities<SwmmHydraulicModel>())
            {
                var modelNode = new EntityHierarchyNode(model);
                modelNode.AddChild(new HierarchyNode(LocalizableString.FromResource(() => SwmmResources.Links), linkSwmms.Where(e => e.Parent != null && e.Parent.Id == model.Id && e.HasResult)));
                modelNode.AddChild(new HierarchyNode(LocalizableString.FromResource(() => SwmmResources.Nodes), nodeSwmms.Where(e => e.Parent != null && e.Parent.Id == model.Id && e.HasResult)));
                resultNode.AddChild(modelNode);
            }

            foreach (var model in store.GetEntities<SwmmHydrologicModel>())
            {
                var modelNode = new EntityHierarchyNode(model);
                // Unlike links and nodes, outputs are not filtered on HasResult.
                modelNode.AddChild(new HierarchyNode(LocalizableString.FromResource(() => SwmmResources.Subcatchment), outputs.Where(e => e.Parent != null && e.Parent.Id == model.Id)));
                resultNode.AddChild(modelNode);
            }

            if (resultNode.HasChildren)
            {
                hierarchy.Find(StandardNodes.ModelsNodeId).AddChild(resultNode);
            }
        }
    }
}
