namespace FendaVia.Influx.Swmm
{
    /// <summary>
    /// Resource keys used as constant arguments of display-name and data-contract attributes; each
    /// value is the name of a <see cref="SwmmResources"/> entry.
    /// </summary>
    internal static class Names
    {
        /// <summary>The resource key "ForecastDuration".</summary>
        public const string ForecastDuration = "ForecastDuration";
        /// <summary>The resource key "ForecastUrl".</summary>
        public const string ForecastUrl = "ForecastUrl";
        /// <summary>The resource key "Grid".</summary>
        public const string Grid = "Grid";
        /// <summary>The resource key "Input".</summary>
        public const string Input = "Input";
        /// <summary>The resource key "MaxAgeing".</summary>
        public const string MaxAgeing = "MaxAgeing";
        /// <summary>The resource key "Node".</summary>
        public const string Node = "Node";
        /// <summary>The resource key "Pollutant".</summary>
        public const string Pollutant = "Pollutant";
        /// <summary>The resource key "PollutantInflowType".</summary>
        public const string PollutantInflowType = "PollutantInflowType";
        /// <summary>The resource key "PollutionProvider".</summary>
        public const string PollutionProvider = "PollutionProvider";
        /// <summary>The resource key "SwmmHotStartForcingInput".</summary>
        public const string SwmmHotStartForcingInput = "SwmmHotStartForcingInput";
        /// <summary>The resource key "SwmmInjection".</summary>
        public const string SwmmInjection = "SwmmInjection";
        /// <summary>The resource key "SwmmMixedInput".</summary>
        public const string SwmmMixedInput = "SwmmMixedInput";
        /// <summary>The resource key "SwmmOutputType".</summary>
        public const string SwmmOutputType = "SwmmOutputType";
        /// <summary>The resource key "SwmmPollutantDryWeatherFlow".</summary>
        public const string SwmmPollutantDryWeatherFlow = "SwmmPollutantDryWeatherFlow";
        /// <summary>The resource key "SwmmPollutantInjectionNodeInflow".</summary>
        public const string SwmmPollutantInjectionNodeInflow = "SwmmPollutantInjectionNodeInflow";
        /// <summary>The resource key "SwmmPollutantScalarInput".</summary>
        public const string SwmmPollutantScalarInput = "SwmmPollutantScalarInput";
        /// <summary>The resource key "SwmmRuleInput".</summary>
        public const string SwmmRuleInput = "SwmmRuleInput";
        /// <summary>The resource key "SwmmScalarInput".</summary>
        public const string SwmmScalarInput = "SwmmScalarInput";
        /// <summary>The resource key "SwmmSpatialHydraulicOuput".</summary>
        public const string SwmmSpatialHydraulicOuput = "SwmmSpatialHydraulicOuput";
        /// <summary>The resource key "Url".</summary>
        public const string Url = "Url";
    }
}
