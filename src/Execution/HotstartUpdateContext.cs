using FendaVia.Influx.Swmm.Configuration;

namespace FendaVia.Influx.Swmm.Execution
{
    /// <summary>
    /// Class defining the context for hotstart file update.
    /// </summary>
    public record HotstartUpdateContext
    {
        /// <summary>The relevant inp file lines for the junction nodes in the inp file.</summary>
        public InpLine[] JunctionNodes { get; init; }

        /// <summary>The relevant inp file lines for the outfall nodes in the inp file.</summary>
        public InpLine[] OutfallNodes { get; init; }

        /// <summary>The relevant inp file lines for the storage nodes in the inp file.</summary>
        public InpLine[] StorageNodes { get; init; }

        /// <summary>The relevant inp file lines for the divider nodes in the inp file.</summary>
        public InpLine[] DividerNodes { get; init; }

        /// <summary>The relevant inp file lines for the conduit links in the inp file.</summary>
        public InpLine[] ConduitLinks { get; init; }

        /// <summary>The relevant inp file lines for the weir links in the inp file.</summary>
        public InpLine[] WeirLinks { get; init; }

        /// <summary>The relevant inp file lines for the pump links in the inp file.</summary>
        public InpLine[] PumpLinks { get; init; }

        /// <summary>The relevant inp file lines for the orifice links in the inp file.</summary>
        public InpLine[] OrificeLinks { get; init; }

        /// <summary>The relevant inp file lines for the outlet links in the inp file.</summary>
        public InpLine[] OutletLinks { get; init; }

        /// <summary>The relevant inp file lines for the pollutant elements in the inp file.</summary>
        public InpLine[] Pollutants { get; init; }

        /// <summary>The relevant inp file lines for the subcatchment elements in the inp file.</summary>
        public InpLine[] Subcatchments { get; init; }

        /// <summary>The model flow unit conversion factor.</summary>
        public double FlowUnitConversion { get; init; }

        /// <summary>The path of the hotstart binary file where the model temporary state needs to be exported.</summary>
        public string? HotstartFilePath { get; init; }

        /// <summary>The relevant inp file lines for the groundwater elements in the inp file.</summary>
        public InpLine[]? Groundwaters { get; init; }

        /// <summary>The relevant inp file lines for the snowpack elements in the inp file.</summary>
        public InpLine[]? SnowPacks { get; init; }
    }
}
