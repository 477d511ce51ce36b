namespace FendaVia.Influx.Swmm.Project {
    using System;
    
    
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ProjectResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ProjectResources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.Swmm.Legacy.Project.ProjectResources", typeof(ProjectResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Conduit Null values.
        /// </summary>
        internal static string ConduitNullValues {
            get {
                return ResourceManager.GetString("ConduitNullValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Curve &apos;{0}&apos; has too many values for the curve type &apos;{1}&apos;.
        /// </summary>
        internal static string CurveTypeNotSupported {
            get {
                return ResourceManager.GetString("CurveTypeNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Divider &apos;{0}&apos; has not supported divider type &apos;{1}&apos;.
        /// </summary>
        internal static string DividerTypeNotSupported {
            get {
                return ResourceManager.GetString("DividerTypeNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &quot;{0}&quot; not found.
        /// </summary>
        internal static string ElementNotFound {
            get {
                return ResourceManager.GetString("ElementNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à flagate status unknow : {0}.
        /// </summary>
        internal static string FlagateStatusUnknown {
            get {
                return ResourceManager.GetString("FlagateStatusUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Unable to find value as: {0} for Flap Gate. Expected YES or NO.
        /// </summary>
        internal static string FlapGatevalueError {
            get {
                return ResourceManager.GetString("FlapGatevalueError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error on Conduit End Contratction or End Coef for &quot;{0}&quot; : &apos;{1}&apos;.
        /// </summary>
        internal static string FormatErrorEndContEndCoef {
            get {
                return ResourceManager.GetString("FormatErrorEndContEndCoef", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error on Curve Params Ponded Area or Evap factor for &quot;{0}&quot; : &apos;{1}&apos;.
        /// </summary>
        internal static string FormatErrorOnCurveParamsPondedEvapFactor {
            get {
                return ResourceManager.GetString("FormatErrorOnCurveParamsPondedEvapFactor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cruve parsing error for &quot;{0}&quot;: &apos;{1}&apos;.
        /// </summary>
        internal static string FormatErrorOnCurveType {
            get {
                return ResourceManager.GetString("FormatErrorOnCurveType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error on parse double &quot;{0}&quot; for &quot;{1}&quot;: &apos;{2}&apos;.
        /// </summary>
        internal static string FormatErrorOnDoubleParse {
            get {
                return ResourceManager.GetString("FormatErrorOnDoubleParse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error Invert Elev, Max depth or Init depth format error for Link &quot;{0}&quot; on node &quot;{1}&quot;: &apos;{2}&apos;.
        /// </summary>
        internal static string FormatErrorOnInvertMaxDepthInitDepth {
            get {
                return ResourceManager.GetString("FormatErrorOnInvertMaxDepthInitDepth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Outfall parsing error for &quot;{0}&quot;: &apos;{1}&apos;.
        /// </summary>
        internal static string FormatErrorOnOutfallType {
            get {
                return ResourceManager.GetString("FormatErrorOnOutfallType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Storage Cruve &quot;{0}&quot; for Node &quot;{1}&quot;: &apos;{2}&apos;.
        /// </summary>
        internal static string FormatErrorOnStorageCruve {
            get {
                return ResourceManager.GetString("FormatErrorOnStorageCruve", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Weir parsing error for &quot;{0}&quot;: &apos;{1}&apos;.
        /// </summary>
        internal static string FormatErrorOnWeirType {
            get {
                return ResourceManager.GetString("FormatErrorOnWeirType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible de parser la chaîne &quot;{0}&quot; en &quot;{1}&quot;.
        /// </summary>
        internal static string ImpossibleParse {
            get {
                return ResourceManager.GetString("ImpossibleParse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à init status unknow : {0}.
        /// </summary>
        internal static string InitStatusUnknown {
            get {
                return ResourceManager.GetString("InitStatusUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Invalid Link &quot;{0}&quot;.
        /// </summary>
        internal static string InvalidLink {
            get {
                return ResourceManager.GetString("InvalidLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Magic number not find, the file is not a SWMM 5 file.
        /// </summary>
        internal static string InvalidMagicNumber {
            get {
                return ResourceManager.GetString("InvalidMagicNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Invalid Node &quot;{0}&quot;.
        /// </summary>
        internal static string InvalidNode {
            get {
                return ResourceManager.GetString("InvalidNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Object is not valid.
        /// </summary>
        internal static string InvalidObject {
            get {
                return ResourceManager.GetString("InvalidObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Junction Error &quot;{0}&quot; has double invert, external invert is not supported on Junction &quot;{1}&quot; .
        /// </summary>
        internal static string JunctionDoubleError {
            get {
                return ResourceManager.GetString("JunctionDoubleError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Flow unit not found, flowunit is needed for hotstarting.
        /// </summary>
        internal static string NoFlowUnitfound_Hotstart {
            get {
                return ResourceManager.GetString("NoFlowUnitfound_Hotstart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Flow units not found, flow_units is needed for the inp.
        /// </summary>
        internal static string NoFlowUnitFoundImport {
            get {
                return ResourceManager.GetString("NoFlowUnitFoundImport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Not enought argument.
        /// </summary>
        internal static string NotEnoughtArgument {
            get {
                return ResourceManager.GetString("NotEnoughtArgument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Null value encountered when reading &quot;{0}&quot; in section &quot;{1}&quot;.
        /// </summary>
        internal static string NullValueEncountered {
            get {
                return ResourceManager.GetString("NullValueEncountered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Object &quot;{0}&quot; cannot be instanciated.
        /// </summary>
        internal static string ObjectCannotInstanciate {
            get {
                return ResourceManager.GetString("ObjectCannotInstanciate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Orifice &quot;{0}&quot; has not supported orifice type &apos;{1}&apos;.
        /// </summary>
        internal static string OrificeTypeNotSupported {
            get {
                return ResourceManager.GetString("OrificeTypeNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Outfall has not supported outfall type &apos;{0}&apos;.
        /// </summary>
        internal static string OutfallTypeNotSupported {
            get {
                return ResourceManager.GetString("OutfallTypeNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pump &quot;{0}&quot; has not supported outlet type &apos;{1}&apos;.
        /// </summary>
        internal static string OutletTypeNotSupported {
            get {
                return ResourceManager.GetString("OutletTypeNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pump Curve &quot;{0}&quot;  has not supported pattern type &apos;{1}&apos;.
        /// </summary>
        internal static string PatternTypeNotSupported {
            get {
                return ResourceManager.GetString("PatternTypeNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Storage &quot;{0}&quot; has not supported storage type &apos;{1}&apos;.
        /// </summary>
        internal static string StorageTypeNotSupported {
            get {
                return ResourceManager.GetString("StorageTypeNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &quot;{0}&quot; exited with the error code &quot;{1}&quot;. 
        ///{2}.
        /// </summary>
        internal static string SwmmExitedWithErrorCode {
            get {
                return ResourceManager.GetString("SwmmExitedWithErrorCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Time serie &quot;{0}&quot; : &quot;{1}&quot; not found.
        /// </summary>
        internal static string TimeSerieTypeNotFound {
            get {
                return ResourceManager.GetString("TimeSerieTypeNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Too many value in pattern &quot;{0}&quot;. Expected is &quot;{1}&quot;.
        /// </summary>
        internal static string TooManyValueInPattern {
            get {
                return ResourceManager.GetString("TooManyValueInPattern", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Curve or Pattern name &apos;{0}&apos; for point &apos;{1}&apos; is invalid : &apos;{2}&apos;.
        /// </summary>
        internal static string TSCurvePatternNameInvalid {
            get {
                return ResourceManager.GetString("TSCurvePatternNameInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Name &apos;{0}&apos; for point &apos;{1}&apos; is an invalid date : &apos;{2}&apos;.
        /// </summary>
        internal static string TSDateInvalid {
            get {
                return ResourceManager.GetString("TSDateInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Name &apos;{0}&apos; for point &apos;{1}&apos; is an invalid TS name.
        /// </summary>
        internal static string TSNameInvalid {
            get {
                return ResourceManager.GetString("TSNameInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Name &apos;{0}&apos; for point &apos;{1}&apos; is an invalid time : &apos;{2}&apos;.
        /// </summary>
        internal static string TSTimeInvalid {
            get {
                return ResourceManager.GetString("TSTimeInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Time serie type &apos;{0}&apos; not supported.
        /// </summary>
        internal static string TSTypeUnknown {
            get {
                return ResourceManager.GetString("TSTypeUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Name &apos;{0}&apos; for point &apos;{1}&apos; is an invalid double : &apos;{2}&apos;.
        /// </summary>
        internal static string TSValueInvalid {
            get {
                return ResourceManager.GetString("TSValueInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Unknown type &quot;{0}&quot; in section &quot;{1}&quot;.
        /// </summary>
        internal static string UnknownType {
            get {
                return ResourceManager.GetString("UnknownType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Value &quot;{0}&quot; is not a Date.
        /// </summary>
        internal static string ValueIsNotADate {
            get {
                return ResourceManager.GetString("ValueIsNotADate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Value &quot;{0}&quot; is not a double.
        /// </summary>
        internal static string ValueIsNotDouble {
            get {
                return ResourceManager.GetString("ValueIsNotDouble", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Weir &quot;{0}&quot; has not supported weir type &apos;{1}&apos;.
        /// </summary>
        internal static string WeirTypeNotSupported {
            get {
                return ResourceManager.GetString("WeirTypeNotSupported", resourceCulture);
            }
        }
    }
}
