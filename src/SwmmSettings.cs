/*
 * Holds SWMM run settings: a path, a shared-data-directory flag, a depth unit and the connection
 * details for a remote node.
 */
using System.ComponentModel.DataAnnotations;

namespace FendaVia.Influx.Swmm;

internal class SwmmSettings
{
    public SwmmSettings()
    {
        // The constructor sets this default first, so any value assigned afterwards replaces it.
        DepthUnit = 0.3048f;
    }

    public bool UseSharedDataDirectory { get; set; }
    public string Path { get; set; }
    public float DepthUnit { get; set; }

    public string RemoteNodeAddress { get; set; }

    public bool RemoteNodeUseSsl { get; set; }

    public string RemoteNodePort { get; set; }

    public string RemoteNodeUserName { get; set; }

    public string RemoteNodePassword { get; set; }
}
