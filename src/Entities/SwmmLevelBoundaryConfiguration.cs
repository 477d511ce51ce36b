/*
 * Adds SWMM-specific checks to level boundary validation after the base rules have run. It first
 * needs a SWMM model with a structure and a time-series collection; if either is missing, it
 * reports one error and stops. Otherwise it reports each time-series node id the model does not
 * contain, the first known id that appears more than once, and each known node that is not an
 * outfall. These later checks all run and add their errors to the same context.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Model.Hydraulic;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities
{
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SwmmLevelBoundaryConfiguration))]
    public class SwmmLevelBoundaryConfiguration : LevelBoundaryConfiguration
    {
        /// <summary>
        /// Runs during configuration-version validation, and every problem it finds is added as an
        /// Error-level entry.
        /// </summary>
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);

            // The as cast gives null when the model is not a SwmmModel, and the next check reports
            // that the same way as a missing model.
            var swmmModel = GetModel() as SwmmModel;

            //Be sure that a model is associated
            if (swmmModel?.ModelStructure == null)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, SwmmResources.LevelBoundaryConditionWithoutModel));
                // Returning here skips every node check, because each of them needs the model
                // structure.
                return;
            }

            //Be sure that a the LevelBoundaryConditionalTimeSeries object is present
            if (LevelBoundaryConditionalTimeSeries?.TimeSeriesCollection == null)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, SwmmResources.LevelBoundaryConditionWithoutTimeSeries));
                // Without the collection there are no node ids to check, so validation stops here.
                return;
            }

            //Check the NodeIds
            var nodeIds = LevelBoundaryConditionalTimeSeries.TimeSeriesCollection.SelectNonNull((timeSeries) => timeSeries.NodeId)
                .Where((nodeId) => swmmModel.ModelStructure.ContainsNode(nodeId));

            //Check that the NodeIds exist in the model
            foreach (var nodeId in LevelBoundaryConditionalTimeSeries.TimeSeriesCollection.SelectNonNull((timeSeries) => timeSeries.NodeId).Except(nodeIds))
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, string.Format(SwmmResources.NotFoundNode, nodeId)));

            //Check the NodeIds for duplicate
            var duplicateNodeIds = nodeIds.GroupBy((n) => n)
                                          .Where((d) => d.Count() > 1)
                                          .Select((g) => g.Key).ToList();

            // Only ids the model contains are grouped, so an unknown id that repeats produces only
            // not-found errors. For example, known ids A, A, B, B give one error naming A, because
            // the message uses only element 0.
            if (duplicateNodeIds.Count > 0)
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, string.Format(SwmmResources.LevelBoundaryConditionWithDuplicatedNodeError, duplicateNodeIds[0])));

            //Get the node instances
            IEnumerable<Node> nodes = swmmModel.ModelStructure.GetNodes(nodeIds.ToArray());

            //Check all the nodes types
            foreach (Node node in nodes)
            {
                // The nodes come from the known ids, so each type error names a node that exists;
                // any type other than outfall is rejected.
                if (node.Type != NodeType.Outfalls)
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, string.Format(SwmmResources.LevelBoundaryConditionWithWrongNodeTypeError, node.Id)));
                }
            }
        }
    }
}
