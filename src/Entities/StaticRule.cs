namespace FendaVia.Influx.Swmm.Entities;

using System.Collections.ObjectModel;
using System.Globalization;
using System.Runtime.Serialization;

/// <summary>
///     Represent a Rule inside a SWMM hydraulic model, that neither can be updated nor changed.
/// </summary>
[DataContract(Namespace = SwmmModelNamespace.ValueV10)]
[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.StaticRule))]
public class StaticRule : ControlRule
{
    /// <summary>
    /// Starts empty, so ExportToSwmm yields only the header line for a new rule.
    /// </summary>
    public StaticRule()
    {
        this.Rule = new Collection<string>();
    }

    /// <summary>
    ///     Gets the collection of lines describing the rule to be sent to SWMM.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.RuleLines))]
    public Collection<string> Rule { get; set; }

    /// <summary>
    ///     Returns collection describing the RTC to be exported inside a file to be read by SWMM.
    /// </summary>
    public ReadOnlyCollection<string> ExportToSwmm()
    {
        // Copies the lines so inserting the header never modifies the stored Rule collection.
        var lines = this.Rule.ToList();
        // Header first, e.g. Name "R1" with two lines gives "RULE R1" followed by them. Formatting
        // uses the current culture.
        lines.Insert(0, string.Format(CultureInfo.CurrentCulture, "RULE {0}", this.Name));

        return lines.AsReadOnly();
    }
}
