using System.Collections.Generic;

using FendaVia.Em2s;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Swmm.Entities;

namespace FendaVia.Influx.Swmm.Execution;

/// <summary>
/// Represents an input for SWMM hydrologic model simulations.
/// </summary>
/// <remarks>The <see cref="InflowInput"/> class encapsulates information about a specific node and its
/// associated inflow inputs.</remarks>
internal class InflowInput
{
    /// <summary>
    /// Initializes a new instance of the <see cref="InflowInput"/> class with the specified node identifier.
    /// </summary>
    /// <param name="nodeId">The unique identifier of the node.</param>
    public InflowInput(string nodeId)
    {
        // Starts empty; inputs are appended by InflowInputs.AddInput.
        NodeId = nodeId;
        Inputs = [];
    }

    /// <summary>
    /// Gets or sets the unique identifier of the node.
    /// </summary>
    public string NodeId { get; set; }

    /// <summary>
    /// Gets or sets the flow inputs for the node.
    /// </summary>
    public List<ModelScalarInput> Inputs { get; set; }
}
