namespace FendaVia.Influx.Swmm.Entities;

using System.Runtime.Serialization;

/// <summary>
///     Represent the GIS view of one <see cref="SwmmGisModel" /> link to store.
/// </summary>
[DataContract(Namespace = SwmmModelNamespace.ValueV10)]
[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SwmmGisLink))]
public class SwmmGisLink : EntityBase
{
    /// <summary>
    /// Both points start unset; nothing here requires them.
    /// </summary>
    public SwmmGisLink()
    {
    }

    /// <summary>
    ///     Gets or sets the first point
    /// </summary>
    [DataMember]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.FirstPoint))]
    public Location Point1 { get; set; }

    /// <summary>
    ///     Gets or sets the second point
    /// </summary>
    [DataMember]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SecondPoint))]
    public Location Point2 { get; set; }
}
