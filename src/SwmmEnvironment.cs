/*
 * Holds process-wide SWMM settings in static properties: remote node connection details, the depth
 * unit, the shared-directory flag and the legacy executable path. InitializeEnvironment copies
 * these values from SwmmSettings, either passed in directly or bound from the "Swmm" configuration
 * section. GetModelDirectory reads the flag, so its result depends on initialization having run.
 */
using Microsoft.Extensions.Configuration;
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using System.IO;

namespace FendaVia.Influx.Swmm;

/// <summary>
/// Environment singleton
/// </summary>
internal static class SwmmEnvironment
{
    #region Properties

    public static bool UseSharedDataDirectory { get; internal set; }

    public static string RemoteNodeAddress { get; internal set; }
    public static bool RemoteNodeUseSsl { get; internal set; }
    public static string RemoteNodePort { get; internal set; }

    public static string RemoteNodeUserName { get; internal set; }
    public static string RemoteNodePassword { get; internal set; }

    public static float DepthUnit { get; internal set; }

    public static string SwmmLegacyExecutablePath { get; internal set; }

    #endregion

    #region Methods

    public static void InitializeEnvironment(SwmmSettings settings)
    {
        ValidationHelper.IsNotNull(settings, nameof(settings));
        // Only the remote node address is required; the port, credentials and path may be null and
        // are copied as they are.
        ValidationHelper.IsNotNull(settings.RemoteNodeAddress, nameof(settings.RemoteNodeAddress));

        DepthUnit = settings.DepthUnit;
        UseSharedDataDirectory = settings.UseSharedDataDirectory;
        RemoteNodeUseSsl = settings.RemoteNodeUseSsl;
        RemoteNodeAddress = settings.RemoteNodeAddress;
        RemoteNodePort = settings.RemoteNodePort;
        RemoteNodeUserName = settings.RemoteNodeUserName;
        RemoteNodePassword = settings.RemoteNodePassword;
        SwmmLegacyExecutablePath = settings.Path;
    }

    public static void InitializeEnvironment(IConfiguration configuration)
    {
        // Binds the "Swmm" section onto SwmmSettings. When the section is absent, Get returns
        // null, which then reaches the null check in the overload above.
        var settings = configuration.GetSection("Swmm").Get<SwmmSettings>();
        InitializeEnvironment(settings);
    }

    public static string GetModelDirectory(string modelName)
    {
        string workspaceFolder = UseSharedDataDirectory ? InfluxEnvironment.NetShareDataDirectory : InfluxEnvironment.DataDirectory;
        // Example: with the flag off and the model name "North Basin", the result is DataDirectory
        // combined with "Swmm" and the file-name-safe form of "North Basin".
        return Path.Combine(workspaceFolder, "Swmm", PathHelper.GetValidStringForFileName(modelName));
    }

    /// <summary>
    /// Resets only DepthUnit to the default held by a fresh SwmmSettings and leaves every other
    /// property untouched.
    /// </summary>
    internal static void SetDepthUnit()
    {
        var settings = new SwmmSettings();
        DepthUnit = settings.DepthUnit;
    }

    #endregion
}
