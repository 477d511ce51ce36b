// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.Entities.
using System.Collections.ObjectModel;
using System.Diagnostics;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution.TasksManagement;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Entities;

/// <summary>
/// A catchment entity (an area whose series are attached to it by tag).
/// </summary>
public class Catchment : InfluxEntity
{
}

/// <summary>
/// An output of a hydrology model: the flow of one sub-catchment.
/// </summary>
public class HydrologyModelOutput : InfluxEntity
{
    /// <summary>
    /// Gets or sets the flow series of the output.
    /// </summary>
    public ScalarTimeSeries FlowTimeSeries { get; set; }

    /// <summary>
    /// Gets or sets the tag (code) of the sub-catchment the output is for.
    /// </summary>
    public string SubCatchmentTag { get; set; }

    /// <summary>
    /// Gets or sets the sub-catchment entity the output is for.
    /// </summary>
    public Catchment SubCatchment { get; set; }
}

/// <summary>
/// Base of the models.
/// </summary>
public class Model : InfluxEntity
{
    /// <summary>
    /// Gets or sets the version of the model configuration.
    /// </summary>
    public string ModelVersion { get; set; }

    /// <summary>
    /// Gets or sets the services of the platform.
    /// </summary>
    public IServiceProvider ServiceProvider { get; set; }

    /// <summary>
    /// Gets or sets the series recording, per run time, whether the run failed (1) or not (0).
    /// </summary>
    public ScalarTimeSeries FaultTimeSeries { get; set; }

    /// <summary>
    /// Returns the output series of the model.
    /// </summary>
    public virtual IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore) => Array.Empty<ITimeSeriesBase>();

    /// <summary>
    /// Saves whether the run at <paramref name="time"/> failed into <see cref="FaultTimeSeries"/> and queues its computes.
    /// </summary>
    public void SaveModelFaultTimeSeries(DateTime time, bool isFaulty, IComputeDispatcherFactory computeDispatcherFactory)
    {
        if (FaultTimeSeries == null)
        {
            return;
        }

        var samples = new[] { InfluxDataSampleHelper.CreateRaw(time, isFaulty ? 1 : 0) };
        FaultTimeSeries.SaveDataSamplesAsync(samples).GetAwaiter().GetResult();
        using var dispatcher = computeDispatcherFactory.Create(Name);
        dispatcher.AppendObservedAndForecastCompute(samples, time, FaultTimeSeries);
    }
}

/// <summary>
/// How the samples of a model input are combined over a time step.
/// </summary>
public enum ModelInputAggregation
{
    /// <summary>The value at the step time.</summary>
    None,

    /// <summary>The value at the step time, varying linearly between samples.</summary>
    Linear,

    /// <summary>The sum of the samples of the step.</summary>
    Sum,
}

/// <summary>
/// The time window (and options) of a model input read.
/// </summary>
public class ModelInputDataQuery
{
    /// <summary>
    /// Initializes a query for the samples from <paramref name="start"/> to <paramref name="end"/>.
    /// </summary>
    public ModelInputDataQuery(DateTime start, DateTime end)
        : this(start, end, TimeSpan.Zero, false)
    {
    }

    /// <summary>
    /// Initializes a query for the samples from <paramref name="start"/> to <paramref name="end"/> with a time step.
    /// </summary>
    public ModelInputDataQuery(DateTime start, DateTime end, TimeSpan step)
        : this(start, end, step, false)
    {
    }

    /// <summary>
    /// Initializes a query for the samples from <paramref name="start"/> to <paramref name="end"/> with a time step.
    /// </summary>
    /// <param name="start">The start of the window.</param>
    /// <param name="end">The end of the window.</param>
    /// <param name="step">The time step.</param>
    /// <param name="regularTimeSteps">Whether one value per time step from start to end is returned instead of the stored samples.</param>
    public ModelInputDataQuery(DateTime start, DateTime end, TimeSpan step, bool regularTimeSteps)
    {
        Start = start;
        End = end;
        Step = step;
        RegularTimeSteps = regularTimeSteps;
    }

    /// <summary>
    /// Gets the start of the window.
    /// </summary>
    public DateTime Start { get; }

    /// <summary>
    /// Gets the end of the window.
    /// </summary>
    public DateTime End { get; }

    /// <summary>
    /// Gets the time step.
    /// </summary>
    public TimeSpan Step { get; }

    /// <summary>
    /// Gets a value indicating whether one value per time step from start to end is returned.
    /// </summary>
    public bool RegularTimeSteps { get; }

    /// <summary>
    /// Gets or sets a value indicating whether a sample repeating the value of the previous one is left out (the last
    /// sample is always kept).
    /// </summary>
    public bool RemoveConstantValues { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether values are current values rather than means over the time step.
    /// </summary>
    public bool UseDiscreteMode { get; set; }
}

/// <summary>
/// Which samples of a series a model input reads.
/// </summary>
public enum ModelInputDataSamplesTypes
{
    /// <summary>The best samples (observed, then forecast) of a flow series.</summary>
    Flow,

    /// <summary>The observed samples only.</summary>
    Observed,

    /// <summary>The best samples: observed, then forecast.</summary>
    Simulated,
}

/// <summary>
/// Base of the model inputs: how the samples read from the series are turned into model input values.
/// </summary>
public abstract class ModelInput : InfluxEntity
{
    /// <summary>
    /// Gets or sets how samples are combined over a time step.
    /// </summary>
    public ModelInputAggregation Aggregation { get; set; }

    /// <summary>
    /// Gets or sets how the value evolves between two samples.
    /// </summary>
    public ModelInputTimeSeriesStepType InterpolationType { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether <see cref="DefaultValue"/> is used where there is no value.
    /// </summary>
    public bool UseDefaultvalue { get; set; }

    /// <summary>
    /// Gets or sets the value used where there is no value.
    /// </summary>
    public double DefaultValue { get; set; }

    /// <summary>
    /// Gets or sets how long a value holds after its sample (zero: no limit).
    /// </summary>
    public TimeSpan HoldTime { get; set; }

    /// <summary>
    /// Validates the input.
    /// </summary>
    public virtual void Validate(IObjectValidationContext context)
    {
    }

    /// <summary>
    /// Reads the samples of <paramref name="timeSeries"/> for <paramref name="query"/> (with the last sample before the
    /// window): observed samples only for <see cref="ModelInputDataSamplesTypes.Observed"/>, best samples otherwise.
    /// </summary>
    protected static DataSample<double>[] ReadSamples(ScalarTimeSeries timeSeries, ModelInputDataSamplesTypes inputDataType, ModelInputDataQuery query)
    {
        return inputDataType == ModelInputDataSamplesTypes.Observed
            ? timeSeries.GetDataSamples(query.Start, query.End, true)
            : timeSeries.GetBestDataSamples(query.Start, query.End, true);
    }

    /// <summary>
    /// Turns samples read for <paramref name="query"/> into input values: keeps the last sample before the window while
    /// it holds, applies <see cref="ModelInputDataQuery.RemoveConstantValues"/>, and gives one value per time step when
    /// <see cref="ModelInputDataQuery.RegularTimeSteps"/> is set.
    /// </summary>
    protected DataSample<double>[] ApplyQuery(IEnumerable<DataSample<double>> samples, ModelInputDataQuery query)
    {
        var ordered = samples.OrderBy(s => s.Time).ToList();
        var previous = ordered.LastOrDefault(s => s.Time < query.Start);
        ordered.RemoveAll(s => s.Time < query.Start);
        if (previous != null && IsHeld(previous, query.Start))
        {
            ordered.Insert(0, previous);
        }

        if (query.RemoveConstantValues)
        {
            ordered = ordered.Where((s, i) => i == 0 || i == ordered.Count - 1 || s.Value != ordered[i - 1].Value).ToList();
        }

        if (!query.RegularTimeSteps || query.Step <= TimeSpan.Zero)
        {
            return ordered.ToArray();
        }

        var values = ordered.Where(s => s.IsValidAndNotMissing()).ToList();
        var result = new List<DataSample<double>>();
        for (var time = query.Start; time <= query.End; time = time.Add(query.Step))
        {
            var value = GetStepValue(values, time, query.Step);
            if (value.HasValue)
            {
                result.Add(InfluxDataSampleHelper.CreateRaw(time, value.Value));
            }
            else if (UseDefaultvalue)
            {
                result.Add(InfluxDataSampleHelper.CreateRaw(time, DefaultValue, true, DataSampleQuality.Estimated));
            }
        }

        return result.ToArray();
    }

    private bool IsHeld(DataSample<double> sample, DateTime time)
    {
        return HoldTime <= TimeSpan.Zero || time - sample.Time <= HoldTime;
    }

    private double? GetStepValue(List<DataSample<double>> values, DateTime time, TimeSpan step)
    {
        if (Aggregation == ModelInputAggregation.Sum)
        {
            var stepValues = values.Where(s => s.Time > time - step && s.Time <= time).ToList();
            return stepValues.Count > 0 ? stepValues.Sum(s => s.Value) : null;
        }

        var previous = values.LastOrDefault(s => s.Time <= time);
        if (previous == null || !IsHeld(previous, time))
        {
            return null;
        }

        var next = values.FirstOrDefault(s => s.Time > time);
        if (InterpolationType == ModelInputTimeSeriesStepType.Linear && next != null && previous.Time < time)
        {
            var ratio = (time - previous.Time).TotalSeconds / (next.Time - previous.Time).TotalSeconds;
            return previous.Value + (next.Value - previous.Value) * ratio;
        }

        return previous.Value;
    }
}

/// <summary>
/// A model input mixing several series (e.g. observed then simulated).
/// </summary>
public class ModelMixedInputDouble : ModelMixedInputDoubleBase
{
    /// <summary>
    /// Gets or sets the series of the input, by priority.
    /// </summary>
    public Collection<ModelMixedInputTimeSeries> Inputs { get; set; } = new Collection<ModelMixedInputTimeSeries>();

    /// <inheritdoc />
    protected override IEnumerable<ModelMixedInputTimeSeries> InputCollection => Inputs;
}

/// <summary>
/// Base of the model inputs mixing several series: at each time the first series (in <see cref="InputCollection"/>
/// order) that has a value gives it.
/// </summary>
public class ModelMixedInputDoubleBase : ModelInput
{
    /// <summary>
    /// Gets the series of the input, by priority.
    /// </summary>
    protected virtual IEnumerable<ModelMixedInputTimeSeries> InputCollection => Enumerable.Empty<ModelMixedInputTimeSeries>();

    /// <summary>
    /// Gets a value indicating whether missing values are replaced by <see cref="ModelInput.DefaultValue"/> when
    /// <see cref="ModelInput.UseDefaultvalue"/> is set.
    /// </summary>
    protected virtual bool ReplaceGridNullValuesByDefault => false;

    /// <summary>
    /// Returns the input values for <paramref name="query"/>.
    /// </summary>
    /// <param name="query">The window and options of the read.</param>
    /// <param name="name">The name the values are read for (used in trace messages).</param>
    public DataSample<double>[] GetScalarDataSamples(ModelInputDataQuery query, string name = null)
    {
        if (!InputCollection.Any(i => i.TimeSeries != null))
        {
            Trace.TraceWarning("The input {0} of {1} has no time series.", Name, name);
        }

        var merged = new SortedList<DateTime, DataSample<double>>();
        foreach (var input in InputCollection.Where(i => i.TimeSeries != null))
        {
            foreach (var sample in ReadSamples(input.TimeSeries, input.InputDataType, query))
            {
                if (!merged.TryGetValue(sample.Time, out var existing) || (!existing.IsNotMissing() && sample.IsNotMissing()))
                {
                    merged[sample.Time] = sample;
                }
            }
        }

        var samples = merged.Values.AsEnumerable();
        if (ReplaceGridNullValuesByDefault && UseDefaultvalue)
        {
            samples = samples.Select(s => s.IsNotMissing() ? s : InfluxDataSampleHelper.CreateRaw(s.Time, DefaultValue, true, DataSampleQuality.Estimated));
        }

        return ApplyQuery(samples, query);
    }
}

/// <summary>
/// One series of a mixed model input, with the samples to read from it.
/// </summary>
public class ModelMixedInputTimeSeries : InfluxEntity
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ModelMixedInputTimeSeries"/> class.
    /// </summary>
    public ModelMixedInputTimeSeries(ModelInputDataSamplesTypes inputDataType, ScalarTimeSeries timeSeries)
    {
        InputDataType = inputDataType;
        TimeSeries = timeSeries;
    }

    /// <summary>
    /// Gets or sets which samples are read.
    /// </summary>
    public ModelInputDataSamplesTypes InputDataType { get; set; }

    /// <summary>
    /// Gets or sets the series.
    /// </summary>
    public ScalarTimeSeries TimeSeries { get; set; }
}

/// <summary>
/// A model input reading one series.
/// </summary>
public class ModelScalarInput : ModelInput
{
    /// <summary>
    /// Gets or sets the series read.
    /// </summary>
    public ScalarTimeSeries TimeSeries { get; set; }

    /// <summary>
    /// Gets or sets which samples of the series are read.
    /// </summary>
    public ModelInputDataSamplesTypes InputDataType { get; set; }

    /// <summary>
    /// Returns the input values for <paramref name="query"/>; empty when no series is set.
    /// </summary>
    /// <param name="query">The window and options of the read.</param>
    /// <param name="name">The name of the model element the input is read for (used in trace messages).</param>
    public DataSample<double>[] GetDataSamples(ModelInputDataQuery query, string name = null)
    {
        if (TimeSeries == null)
        {
            Trace.TraceWarning("The input {0} of {1} has no time series.", Name, name);
            return Array.Empty<DataSample<double>>();
        }

        return ApplyQuery(ReadSamples(TimeSeries, InputDataType, query), query);
    }
}

/// <summary>
/// A node of a network model.
/// </summary>
public class NetworkNode : InfluxEntity
{
    /// <summary>
    /// Gets or sets the WGS84 position of the node.
    /// </summary>
    public Location Location { get; set; }
}
