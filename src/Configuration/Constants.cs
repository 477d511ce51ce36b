/*
 * Collects the fixed strings and characters the SWMM code uses to read and write .inp text:
 * section names and prefixes, column labels, option keys, hotstart and report keywords, and format
 * strings for control rule clauses. Every member is a const in an internal static class, so it
 * holds no state and needs no setup before use.
 */
namespace FendaVia.Influx.Swmm.Configuration
{
    internal static class Constants
    {
        /// <summary>
        /// Has no leading dot, unlike DataFileExtension, so building a file name needs one added,
        /// e.g. "model" + "." + InpFileExtension gives "model.inp".
        /// </summary>
        public const string InpFileExtension                = "inp";

        /// <summary>
        /// A line beginning with this bracket opens a section, e.g. "[CONDUITS]"; the section names
        /// below are the text between the brackets.
        /// </summary>
        public const string SectionStart                    = "[";
        public const string WhiteSpaceSeparator             = " ";
        public const string DoubleQuote                     = "\"";
        /// <summary>
        /// In .inp text a semicolon starts a comment, so the rest of such a line carries no data.
        /// </summary>
        public const string CommentEscape                   = ";";
        /// <summary>
        /// Includes its dot, so it can be appended directly: "rain" + DataFileExtension gives
        /// "rain.dat".
        /// </summary>
        public const string DataFileExtension               = ".dat";
        public const string FilesSection                    = "FILES";
        /// <summary>
        /// A *Prefix value is only the start of a header, e.g. "JUNC" begins "JUNCTIONS" and
        /// "POLLUT" begins "POLLUTANTS", while FILES, CONDUITS, XSECTIONS, PUMPS and REPORT are
        /// whole names; a prefix test against "OPTION" also accepts "OPTIONS".
        /// </summary>
        public const string TimeSeriesSectionPrefix         = "TIMESERIES";
        public const string PollutantsSectionPrefix         = "POLLUT";
        public const string GroundwatersSectionPrefix         = "GROUNDWATER";
        public const string SnowPacksSectionPrefix         = "SNOWPACK";
        public const string OptionsSectionPrefix            = "OPTION";
        public const string SubcatchmentsSectionPrefix      = "SUBCATCHMENT";
        public const string OutfallsSectionPrefix            = "OUTFALL";
        public const string JunctionsSectionPrefix          = "JUNC";
        public const string DividersSectionPrefix           = "DIVIDER";
        public const string StorageSectionPrefix            = "STORAGE";
        public const string CoordinatesSectionPrefix        = "COORDINATE";
        public const string PolygonsSectionPrefix           = "POLYGON";
        public const string ConduitsSection                 = "CONDUITS";
        public const string XSections                       = "XSECTIONS";
        public const string PumpsSection                    = "PUMPS";
        public const string WeirsSectionPrefix              = "WEIR";
        public const string OrificesSectionPrefix           = "ORIFICE";
        public const string OutletsSectionPrefix           = "OUTLET";
        public const string ProfilesSectionPrefix           = "PROFILE";
        public const string RainGagesSectionPrefix          = "RAINGAGE";
        public const string InflowsSectionPrefix            = "INFLOW";
        public const string ControlRulesSectionPrefix       = "CONTROLS";
        public const string ReportSection                   = "REPORT";


        /// <summary>
        /// A char for String.Split; several labels below contain this same space, such as "From
        /// Node" and "Rain Gage", so splitting a header line on it alone yields two tokens for each
        /// of them.
        /// </summary>
        public const char ColumnsSeparator                  = ' ';
        public const string NameColumn                      = "Name";
        public const string SubcatchmentsColumn             = "Subcatchment";
        public const string XCoordColumn                    = "X-Coord";
        public const string YCoordColumn                    = "Y-Coord";
        public const string ElevationColumn                 = "Elevation";
        public const string MaxDepthColumn                  = "MaxDepth";
        public const string FromNodeColumn                  = "From Node";
        public const string ToNodeColumn                    = "To Node";
        public const string LengthColumn                    = "Length";
        public const string InOffsetColumn                  = "In Offset";
        public const string OutOffsetColumn                 = "Out Offset";
        public const string Geom1Column                     = "Geom1";
        public const string LinkColumn                      = "Link";
        public const string NodeColumn                      = "Node";
        public const string CrestHtColumn                   = "CrestHt";
        public const string OffsetColumn                    = "Offset";
        public const string RainGageColumn                  = "Rain Gage";
        public const string ConsistuentColumn               = "Consistuent";
        public const string TimeSeriesColumn                = "Time Series";
        public const string TypeColumn                      = "Type";
        public const string MFactorColumn                   = "MFactor";
        public const string SFactorColumn                   = "SFactor";
        public const string BaselineColumn                  = "Baseline";
        public const string PatternColumn                   = "Pattern";
        public const string StageDataColumn                 = "Stage Data";
        public const string DateColumn                      = "Date";
        public const string TimeColumn                      = "Time";
        public const string ValueColumn                     = "Value";

        // Options section
        public const string ElevationOption                 = "ELEVATION";
        /// <summary>
        /// Option keys as written first on a line of the OPTIONS section, followed by the value,
        /// e.g. "FLOW_UNITS CMS" or "IGNORE_ROUTING NO".
        /// </summary>
        public const string ReportStepOption                = "REPORT_STEP";
        public const string ThreadsOption                   = "THREADS";
        public const string StartDateOption                 = "START_DATE";
        public const string StartTimeOption                 = "START_TIME";
        public const string ReportStartDateOption           = "REPORT_START_DATE";
        public const string ReportStartTimeOption           = "REPORT_START_TIME";
        public const string EndDateOption                   = "END_DATE";
        public const string EndTimeOption                   = "END_TIME";
        public const string FlowUnitsOption                 = "FLOW_UNITS";
        public const string LinkOffsetsOption               = "LINK_OFFSETS";
        public const string WetStepOption                   = "WET_STEP";
        public const string IgnoreRoutingOption             = "IGNORE_ROUTING";

        public const string UpstreamInvert                  = "UpstreamInvert";
        /// <summary>
        /// Same text as ControlRulesLevelName; the two are separate constants, so changing one
        /// leaves the other unchanged.
        /// </summary>
        public const string DepthValue                      = "DEPTH";

        // HotStart
        public const string SaveHotstart                    = "SAVE HOTSTART";
        /// <summary>
        /// Each hotstart keyword contains a space, so it must be matched as a two-word phrase at
        /// the start of a FILES line rather than as a single first column.
        /// </summary>
        public const string UseHotstart                     = "USE HOTSTART";

        // Boundary configurations
        public const string BoundaryConfigurationIdsSeparator = ",";
        /// <summary>
        /// Same text as the SwmmDynamicRuleType member names, so
        /// SwmmDynamicRuleType.Forecast.ToString() equals Forecast.
        /// </summary>
        public const string Forecast = "Forecast";
        public const string Hindcast = "Hindcast";

        // Report
        public const string ReportSubcatchments = "SUBCATCHMENTS";
        public const string ReportNodes         = "NODES";
        public const string ReportLinks         = "LINKS";

        // Control Rules
        public const string ControlRulesIFKeyword                          = "IF";
        public const string ControlRulesRULEKeyword                         = "RULE";
        public const string ControlRulesPriority                            = "4";

        /// <summary>
        /// Takes five arguments, e.g. formatting with ORIFICE, O1, 0.5, 0.1, 0.0 gives "THEN
        /// ORIFICE O1 SETTING = PID 0.5 0.1 0.0".
        /// </summary>
        public const string ControlRulesThenPIDSetting                      = "THEN {0} {1} SETTING = PID {2} {3} {4}";

        /// <summary>
        /// Writes ORIFICE into the text itself, whereas the weir format takes the link keyword as
        /// {0}: formatting that one with WEIR, W1, ts_W1 gives "THEN WEIR W1 SETTING = TIMESERIES
        /// ts_W1".
        /// </summary>
        public const string ControlRulesThenOrificeTimeSeriesSetting        = "THEN ORIFICE {0} SETTING = TIMESERIES {1}";
        
        public const string ControlRulesThenWeirTimeSeriesSetting           = "THEN {0} {1} SETTING = TIMESERIES {2}";

        public const string ControlRulesThenStatusTimeSeriesSetting         = "THEN PUMP {0} SETTING = TIMESERIES {1}";

        public const string ControlRulesLinkFlowCondition                   = "LINK {0} FLOW <> {0}";

        public const string ControlRulesLevelName = "DEPTH";
        public const string ControlRulesPositionName = "POSITION";
        public const string ControlRulesPercentageName = "OPENING_PERCENTAGE";

        public const string ControlRulesPumpKeyword = "PUMP";
        public const string ControlRulesOrificeKeyword = "ORIFICE";
        public const string ControlRulesWeirKeyword = "WEIR";

        public const string SnakeCaseSeparator = "_";

        /// <summary>
        /// Kept as text so it is written exactly as "1.0"; the double 1.0 would format as "1"
        /// through ToString.
        /// </summary>
        public const string DefaultFactorValue = "1.0";

        public const string TimeSeriesNamePrefix = "ts_"; 

        public const string InflowTypeFlow = "FLOW";

        public const string InflowNamePrefix = "inflow_";

        /// <summary>
        /// Same text as RainfallDataType.FILE, so the enum name and this keyword compare equal as
        /// strings.
        /// </summary>
        public const string FileLineTypeIdentifier = "FILE";

        public const string YES = "YES";
        public const string NO = "NO";
        public const string All = "ALL";

        public const string InvertElevationProperty = "InvertElevation";
    }
}
