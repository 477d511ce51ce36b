// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.Model.Hydraulic.Execution.
using System.Globalization;
using System.Xml.Linq;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Model.Hydraulic.Execution;

/// <summary>
/// The values of one result type of one element of a hydraulic model, read from a run.
/// </summary>
public class HydraulicModelElementResults
{
    /// <summary>
    /// Initializes a new instance of the <see cref="HydraulicModelElementResults"/> class.
    /// </summary>
    /// <param name="externalId">The id of the element in the model.</param>
    /// <param name="type">The result type.</param>
    public HydraulicModelElementResults(string externalId, HydraulicModelResultType type)
    {
        ExternalId = externalId;
        Type = type;
    }

    /// <summary>
    /// Gets the id of the element in the model.
    /// </summary>
    public string ExternalId { get; }

    /// <summary>
    /// Gets the result type.
    /// </summary>
    public HydraulicModelResultType Type { get; }

    /// <summary>
    /// Gets or sets the pollutant of a concentration result.
    /// </summary>
    public string PollutantName { get; set; }

    /// <summary>
    /// Gets the values, in time order.
    /// </summary>
    public List<TimeValue<double>> Values { get; } = new List<TimeValue<double>>();
}

/// <summary>
/// An execution of a hydraulic model, whose files are in a folder of its own.
/// </summary>
/// <typeparam name="T">The type of the executed model.</typeparam>
public class HydraulicModelExecution<T> : ModelExecution<T>
    where T : HydraulicModel
{
    /// <summary>
    /// The name of the file the engine log is saved in.
    /// </summary>
    public const string ModelLogFileName = "model.log";

    /// <summary>
    /// The name of the file the run information is saved in.
    /// </summary>
    public const string RunInformationFileName = "run.xml";

    private readonly string directoryName;

    /// <summary>
    /// Initializes a new instance of the <see cref="HydraulicModelExecution{T}"/> class.
    /// </summary>
    /// <param name="directoryName">The name of the folder of the engine below the data folder.</param>
    protected HydraulicModelExecution(string directoryName)
    {
        this.directoryName = directoryName;
    }

    /// <summary>
    /// Gets or sets the id of the run configuration the execution was run with.
    /// </summary>
    public Guid? RunConfigurationId { get; set; }

    /// <summary>
    /// Gets the number of the run (its id).
    /// </summary>
    public int RunNumber => Id;

    /// <inheritdoc />
    public override string RunDirectory
    {
        get => base.RunDirectory ?? Path.Combine(InfluxEnvironment.DataDirectory, directoryName ?? string.Empty, Model?.Name ?? string.Empty, Id.ToString("00000000", CultureInfo.InvariantCulture));
        set => base.RunDirectory = value;
    }

    /// <summary>
    /// Saves the log of the engine in the run folder.
    /// </summary>
    public void SaveModelLog(string log)
    {
        Directory.CreateDirectory(RunDirectory);
        File.WriteAllText(Path.Combine(RunDirectory, ModelLogFileName), log ?? string.Empty);
    }

    /// <summary>
    /// Saves the information of the execution in the run folder.
    /// </summary>
    public void SaveRunInformation()
    {
        var element = new XElement("ModelExecution");
        SerializeExtraInformation(element);
        Directory.CreateDirectory(RunDirectory);
        element.Save(Path.Combine(RunDirectory, RunInformationFileName));
    }

    /// <summary>
    /// Writes the information of the execution to an element.
    /// </summary>
    public virtual void SerializeExtraInformation(XElement element)
    {
        ArgumentNullException.ThrowIfNull(element);
        element.SetAttributeValue(nameof(Id), Id);
        element.SetAttributeValue(nameof(Name), Name);
        element.SetAttributeValue(nameof(ForecastTime), ForecastTime.ToString("o", CultureInfo.InvariantCulture));
        element.SetAttributeValue(nameof(Hindcast), Hindcast.ToString("c", CultureInfo.InvariantCulture));
        element.SetAttributeValue(nameof(Forecast), Forecast.ToString("c", CultureInfo.InvariantCulture));
        element.SetAttributeValue(nameof(RunConfigurationId), RunConfigurationId);
        element.SetAttributeValue(nameof(PreviousRunId), PreviousRunId);
        element.SetAttributeValue(nameof(ExecutionMachine), ExecutionMachine);
    }

    /// <summary>
    /// Reads the information of the execution from an element.
    /// </summary>
    public virtual void DeserializeExtraInformation(XElement element)
    {
        ArgumentNullException.ThrowIfNull(element);
        if (element.Attribute(nameof(RunConfigurationId)) is { } runConfigurationId)
        {
            RunConfigurationId = Guid.Parse(runConfigurationId.Value);
        }

        if (element.Attribute(nameof(PreviousRunId)) is { } previousRunId)
        {
            PreviousRunId = int.Parse(previousRunId.Value, CultureInfo.InvariantCulture);
        }

        ExecutionMachine = element.Attribute(nameof(ExecutionMachine))?.Value;
    }
}

/// <summary>
/// The data of a hydraulic model run given to the steps of the run service.
/// </summary>
public class HydraulicModelExecutionContext
{
    /// <summary>
    /// Gets or sets the run configuration.
    /// </summary>
    public RunConfiguration RunConfiguration { get; set; }

    /// <summary>
    /// Gets or sets the context of the task that runs the model.
    /// </summary>
    public IInfluxTaskExecutionContext TaskExecutionContext { get; set; }
}

/// <summary>
/// The times of a hydraulic model run.
/// </summary>
public class HydraulicModelRunStartInfo
{
    /// <summary>
    /// Gets or sets a value indicating whether the run is asked by a user.
    /// </summary>
    public bool IsManualExecution { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the run must not start from a previous run.
    /// </summary>
    public bool ForceColdStart { get; set; }

    /// <summary>
    /// Gets or sets the time of forecast.
    /// </summary>
    public DateTime TimeOfForecast { get; set; }

    /// <summary>
    /// Gets or sets the period simulated before the time of forecast.
    /// </summary>
    public TimeSpan Hindcast { get; set; }

    /// <summary>
    /// Gets or sets the period simulated after the time of forecast.
    /// </summary>
    public TimeSpan Forecast { get; set; }

    /// <summary>
    /// Gets or sets the folder of the run.
    /// </summary>
    public string RunDirectory { get; set; }

    /// <summary>
    /// Gets the start of the simulated period: the time of forecast minus the hindcast.
    /// </summary>
    public virtual DateTime StartTime => TimeOfForecast - Hindcast;

    /// <summary>
    /// Gets the end of the simulated period: the time of forecast plus the forecast.
    /// </summary>
    public virtual DateTime EndTime => TimeOfForecast + Forecast;
}

/// <summary>
/// Finds the previous run a new run starts from.
/// </summary>
public interface IHotstartService
{
    /// <summary>
    /// Gets the previous run a run starts from, or null for a cold start.
    /// </summary>
    ModelExecution GetPreviousRun(IInfluxTaskExecutionContext context, HydraulicModelRunStartInfo startInfo, RunConfiguration runConfiguration);
}
