using System.Collections.Generic;

using FendaVia.Em2s.Connector;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Swmm.Entities;

namespace FendaVia.Influx.Swmm.Execution;

/// <summary>
/// Represents a collection of inflow inputs for SWMM hydrologic models.
/// </summary>
/// <remarks>This class is designed to store and organize inflow inputs associated with node identifiers.</remarks>
internal class InflowInputs
{
    /// <summary>
    /// Gets the collection of inflow inputs.
    /// </summary>
    public InflowInput[] Inputs => [.. inputs.Values];

    /// <summary>
    /// One entry per node identifier, keys compared with the default string comparer, so they are
    /// case-sensitive.
    /// </summary>
    private readonly Dictionary<string, InflowInput> inputs = [];

    /// <summary>
    /// Adds a node providing an intial flow input to the collection of inflow inputs.
    /// </summary>
    /// <param name="nodeId">The node identifier to add.</param>
    /// <param name="injectionNode">The injection node to add.</param>
    public void AddInput(string nodeId, ModelScalarInput injectionNode)
    {
        // The first input for a node creates its entry; later ones with the same id are appended
        // to it.
        if (!inputs.TryGetValue(nodeId, out var inflowInput))
        {
            inflowInput = new InflowInput(nodeId);
            inputs.Add(nodeId, inflowInput);
        }

        inflowInput.Inputs.Add(injectionNode);
    }

    /// <summary>
    /// Adds a node provider to the collection of inflow inputs.
    /// </summary>
    /// <param name="injectionNode">The injection node to add.</param>
    public void AddInput(SwmmInjectionNode injectionNode)
    {
        // Grouped by the node's unique identifier, so injections into the same node share one
        // entry.
        if (!inputs.TryGetValue(injectionNode.Node.UniqueIdentifier, out var inflowInput))
        {
            inflowInput = new InflowInput(injectionNode.Node.UniqueIdentifier);
            inputs.Add(injectionNode.Node.UniqueIdentifier, inflowInput);
        }

        inflowInput.Inputs.Add(injectionNode);
    }
}
