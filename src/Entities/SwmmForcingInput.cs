using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm.Entities;

/// <summary>
///     Represents a generic SWMM forcing input.
/// </summary>
/// <remarks>
///     Share the common properties between <see cref="SwmmDryWeatherFlow" /> and <see cref="SwmmIafFlow" />.
/// </remarks>
[DataContract(Namespace = SwmmModelNamespace.ValueV10)]
[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SwmmForcingInput))]
public class SwmmForcingInput : IContextualValidatableObject
{
    /// <summary>
    /// Flow is the default data type and the time-series reference is never null after
    /// construction.
    /// </summary>
    public SwmmForcingInput()
    {
        this.TimeSeriesReference = new ScalarTimeSeriesReference();
        this.InputDataType = ModelInputDataSamplesTypes.Flow;
    }

    /// <summary>
    ///     Gets or sets the type of the data supplied.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.InputDataType))]
    public ModelInputDataSamplesTypes InputDataType { get; set; }

    /// <summary>
    ///     Gets the timeseries of the flow.
    /// </summary>
    [ShowTimeSeriesInHierarchy]
    public Em2s.TimeSeries.ScalarTimeSeries TimeSeries
    {
        get => this.TimeSeriesReference.Instance;
        set => this.TimeSeriesReference.Instance = value;
    }

    /// <summary>
    ///     Gets or sets the entity reference to the instance of <see cref="Em2s.TimeSeries.ScalarTimeSeries" />.
    /// </summary>
    [DataMember(Name = "TimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.TimeSeries))]
    private ScalarTimeSeriesReference TimeSeriesReference { get; set; }

    /// <inheritdoc />
    public void Validate(IObjectValidationContext context)
    {
        // The only check is that a time series is referenced; the data type is not validated.
        context.CheckEntityReferenceIsNotNull(this, this.TimeSeriesReference);
    }
}
