// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespaces the module imports that hold nothing it uses.

namespace FendaVia.Em2s.Connector
{
    /// <summary>
    /// A using directive compiles only for a namespace that declares some type; each empty class
    /// supplies one and nothing more.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Em2s.Core
{
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Em2s.Core.Connectors
{
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Em2s.Core.TimeSeries
{
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Em2s.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Em2s.IO
{
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Em2s.Runtime.Abstractions
{
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Influx.Configuration.Data
{
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Influx.Configuration.Data.Converter
{
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Influx.Configurations
{
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Influx.Core
{
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Influx.Core.Validation
{
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Influx.Enumeration
{
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Influx.Hydraulic
{
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Influx.Properties
{
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Influx.Scenario.BoundaryCondition
{
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Influx.Services
{
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Influx.SummerNet.Configuration.Converter
{
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Influx.Model.Hydraulic.Entities
{
    internal static class NamespaceMarker
    {
    }
}

namespace Lordetro.Em2s.Application.BuildingBlocks
{
    internal static class NamespaceMarker
    {
    }
}

namespace Lordetro.Em2s.Application.Configuration.Abstractions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Lordetro.Em2s.Application.Configurator
{
    internal static class NamespaceMarker
    {
    }
}

namespace FendaVia.Influx.SwmmRunner.Runner
{
    internal static class NamespaceMarker
    {
    }
}
