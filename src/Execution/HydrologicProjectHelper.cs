using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Project;
using FendaVia.Influx.Swmm.Project.Model;
using FendaVia.Influx.TimeSeries;
using Pollutant = FendaVia.Influx.Swmm.Entities.Pollutant;
using WashOff = FendaVia.Influx.Swmm.Project.Model.WashOff;

namespace FendaVia.Influx.Swmm.Execution;

/// <summary>
/// Provides extension methods for managing hydrologic models in SWMM projects.
/// </summary>
public static class HydrologicProjectHelper
{
    /// <summary>
    /// Configures temperature time series for the SWMM project based on the provided hydrologic model and time
    /// range.
    /// </summary>
    /// <remarks>This method adds a temperature time series to the SWMM project if the hydrologic model's
    /// temperature time series contains data within the specified time range. The time series is only added if it does
    /// not already exist in the project. The temperature time series is named "TEMPERATURE" to identify it within the
    /// project.</remarks>
    /// <param name="project">The SWMM project to which the temperature time series is being configured. This parameter cannot be null.</param>
    /// <param name="hydrologicModel">The hydrologic model containing the temperature time series. This parameter cannot be null.</param>
    /// <param name="start">The start of the time range for which the temperature data should be retrieved.</param>
    /// <param name="end">The end of the time range for which the temperature data should be retrieved.</param>
    public static void SetTemperature(this SwmmProject project, 
        SwmmHydrologicModel hydrologicModel, DateTime start, DateTime end)
    {
        if (hydrologicModel.TemperatureTimeSeries != null)
        {
            var temperature = "TEMPERATURE";

            // The series is created once per project; when a "TEMPERATURE" series already exists,
            // the project's temperature setting is left unchanged.
            if (!project.TimeSeries.Any(e => e.Name == temperature))
            {
                var query = new ModelInputDataQuery(start, end);
                var samples = hydrologicModel.TemperatureTimeSeries.GetDataSamples(query).ToArray();

                // With no samples in the range, no series is added and the temperature source is
                // not switched to it.
                if (samples.Length > 0)
                {
                    project.AddSerie(temperature, samples);

                    project.Temperature.SetTimeSeries(temperature);
                }
            }
        }
    }

    /// <summary>
    /// Configures the rain gauges for a SWMM project based on the specified hydrologic model and time range.
    /// </summary>
    /// <remarks>This method populates the rain gauges for the specified SWMM project, ensuring that each
    /// gauge is associated with the appropriate subcatchment. It also handles the conversion of time series data based
    /// on the specified time step and performs cancellation checks to allow for responsive cancellation during long
    /// operations.</remarks>
    /// <param name="project">The SWMM project to configure with rain gauges. This parameter cannot be null.</param>
    /// <param name="store">The execution entity store containing the hydrologic inputs.</param>
    /// <param name="hydrologicModel">The hydrologic model that provides the input parameters for configuring the rain gauges. This parameter
    /// cannot be null.</param>
    /// <param name="start">The start date of the time range for which the rain gauge data will be configured.</param>
    /// <param name="end">The end date of the time range for which the rain gauge data will be configured.</param>
    /// <param name="token">A cancellation token that can be used to cancel the operation.</param>
    public static void SetRainGauges(this SwmmProject project, IExecutionEntityStore store, SwmmHydrologicModel hydrologicModel, DateTime start, DateTime end, CancellationToken token)
    {
        // Gauges are rebuilt from scratch on every call, but existing TS_ series are reused below
        // rather than recomputed.
        project.RainGauges = [];

        var inputs = hydrologicModel.InitializeInputs(store);

        foreach (var driverSubCatchment in project.Subcatchments)
        {
            token.ThrowIfCancellationRequested();

            // Each subcatchment must match exactly one input area by name, ignoring case; no match
            // throws, and more than one match also throws from SingleOrDefault.
            var daSub = inputs.SingleOrDefault(e => string.Equals(e.Area.Name, driverSubCatchment.NameId, StringComparison.OrdinalIgnoreCase)) ?? throw new NotSupportedException(StringHelper.FormatInvariantCulture(SwmmResources.MissingSubInRainfall, driverSubCatchment.NameId));
            var serieName = $"TS_{driverSubCatchment.NameId}";

            var gauge = new RainGauge
            {
                NameId = $"R_{driverSubCatchment.NameId}",
                Form = RainGauge.RainfallForm.INTENSITY,
                RainfallType = RainGauge.RainfallDataType.TIMESERIES,
                SCF = 1,
                Interval = hydrologicModel.TimeSeriesStep,
                TSName = serieName,
            };

            driverSubCatchment.RainGage = gauge.NameId;

            project.RainGauges.Add(gauge);

            // The gauge is still attached when its series already exists, so the earlier series
            // keeps being used as is.
            if (!project.TimeSeries.Any(e => e.NameId == serieName))
            {
                var intensityInHours = daSub.TimeSeries.GetBestDataSamples(start, end).ToArray();

                // Scale from a per-step sum to an hourly intensity, e.g. a 5 minute interval gives
                // 3600 / 300 = 12.
                double hourlyScale = TimeSpan.FromHours(1).TotalSeconds / gauge.Interval.TotalSeconds;
                DateTime? previousTime = null;
                double? previousValue = null;

                List<DataSample<double>> samples = [];

                // With no input samples, no series is added even though the gauge points to it.
                if (intensityInHours.Length != 0)
                {
                    var step = start;

                    // The end is inclusive, so a step starting exactly at end is emitted too.
                    while (step <= end)
                    {
                        token.ThrowIfCancellationRequested();

                        var stepEnd = step.Add(gauge.Interval);

                        var availables = intensityInHours.Where(e => DataSampleHelper.IsValidAndNotMissing(e))
                            .Where(e => e.Time >= step && e.Time < stepEnd).ToArray();

                        // The first valid sample at or after this step's end tells how long the
                        // current values last.
                        var futureComplete = intensityInHours.Where(e => DataSampleHelper.IsValidAndNotMissing(e)).FirstOrDefault(e => e.Time >= stepEnd);

                        if (availables.Length != 0)
                        {
                            if (futureComplete != null)
                            {
                                previousTime = futureComplete.Time;

                                // When the next sample is one interval or more beyond this
                                // step's end, the sum is spread over the whole gap instead. E.g. a
                                // 5 minute interval with the next sample 15 minutes after step
                                // gives 3600 / 900 = 4.
                                if (futureComplete.Time >= stepEnd.Add(gauge.Interval))
                                {
                                    hourlyScale = TimeSpan.FromHours(1).TotalSeconds / (futureComplete.Time - step).TotalSeconds;
                                }
                                else
                                {
                                    hourlyScale = TimeSpan.FromHours(1).TotalSeconds / gauge.Interval.TotalSeconds;
                                }
                            }
                            else
                            {
                                // With no later sample, the hold time is guessed from the last two
                                // samples' spacing, or one interval if only one sample is known.
                                var available = intensityInHours.Where(e => DataSampleHelper.IsValidAndNotMissing(e))
                                    .Where(e => e.Time <= step).ToList();

                                if (available.Count >= 2)
                                {
                                    available = available.OrderByDescending(e => e.Time).Take(2).ToList();

                                    var diff = available[0].Time - available[1].Time;

                                    previousTime = available[0].Time + diff;
                                }
                                else if (available.Count == 1)
                                {
                                    previousTime = available[0].Time + gauge.Interval;
                                }
                            }

                            // The scaling factor persists across steps, so a step with no later
                            // sample reuses the last computed factor.
                            var value = availables.Sum(e => e.Value) * hourlyScale;

                            previousValue = value;

                            samples.Add(InfluxDataSampleHelper.CreateRaw(step, value));
                        }
                        else if (previousValue.HasValue && previousTime.HasValue)
                        {
                            // Steps inside a gap keep the last value until the expected next
                            // sample time, then fall to zero.
                            if (step < previousTime.Value)
                            {
                                samples.Add(InfluxDataSampleHelper.CreateRaw(step, previousValue.Value));
                            }
                            else
                            {
                                samples.Add(InfluxDataSampleHelper.CreateRaw(step, 0));
                            }
                        }
                        else
                        {
                            samples.Add(InfluxDataSampleHelper.CreateRaw(step, 0));
                        }

                        step = stepEnd;
                    }

                    project.AddSerie(serieName, samples.ToArray());
                }
            }
        }
    }

    /// <summary>
    /// Configures the SWMM project with the specified hydrologic model parameters.
    /// </summary>
    /// <remarks>This method populates the SWMM project with land use, coverage, build-up, and wash-off data
    /// based on the provided hydrologic model and simulation time frame. It ensures that the project is set up for
    /// accurate hydrologic analysis, including pollution modeling if enabled.</remarks>
    /// <param name="project">The SWMM project to be configured. This parameter cannot be null.</param>
    /// <param name="entityStore">The execution entity store containing the hydrologic inputs.</param>
    /// <param name="hydrologicModel">The hydrologic model that defines the parameters for the SWMM project. This parameter cannot be null.</param>
    /// <param name="startTime">The start time of the simulation period.</param>
    /// <param name="endTime">The end time of the simulation period.</param>
    /// <param name="coldStart">Indicates whether the simulation should start from a cold state. If <see langword="true"/>, the project
    /// will be configured for a cold start; otherwise, it will continue from a previous state.</param>
    /// <param name="token">A cancellation token that can be used to cancel the configuration operation.</param>
    public static void SetQuality(this SwmmProject project, IExecutionEntityStore entityStore, 
        SwmmHydrologicModel hydrologicModel, DateTime startTime, DateTime endTime, 
        bool coldStart, CancellationToken token)
    {
        // All quality sections are cleared first, so a run with pollution disabled or no
        // pollutants ends with none.
        project.Coverages = [];
        project.BuildUps = [];
        project.LandUses = [];
        project.WashOffs = [];

        if (hydrologicModel.EnablePollution)
        {
            var pollutants = entityStore.Entities.OfType<Pollutant>().Where(e => e.Parent != null && e.Parent.Id == hydrologicModel.Id).ToList();

            if (pollutants.Count > 0)
            {
                var inputs = hydrologicModel.InitializeInputs(entityStore);

                foreach (var driverSubCatchment in project.Subcatchments)
                {
                    token.ThrowIfCancellationRequested();

                    // Same name rule as for rain gauges: exactly one case-insensitive match is
                    // required.
                    var daSub = inputs.SingleOrDefault(e => string.Equals(e.Area.Name, driverSubCatchment.NameId, StringComparison.OrdinalIgnoreCase)) ?? throw new NotSupportedException(StringHelper.FormatInvariantCulture(SwmmResources.MissingSubInCatchment, driverSubCatchment.NameId));
                    var landUseName = StringHelper.FormatInvariantCulture("LANDUSE_{0}", driverSubCatchment.NameId);

                    var landUse = new LandUse
                    {
                        Name = landUseName,
                        NameId = landUseName,
                    };

                    // Each subcatchment gets its own land use covering all of its area.
                    var coverage = new Coverage
                    {
                        NameId = landUseName,
                        LandUse = landUseName,
                        Subcatchment = driverSubCatchment.NameId,
                        Percent = 100,
                    };

                    project.LandUses.Add(landUse);
                    project.Coverages.Add(coverage);

                    foreach (var pollutant in pollutants)
                    {
                        token.ThrowIfCancellationRequested();

                        var serieName = string.Format("TS_{0}_{1}", driverSubCatchment.NameId, pollutant.Name);

                        var production = PollutionConnector.GetProductionSerie(daSub.Area, pollutant);

                        // With no production series for this area and pollutant, neither build-up
                        // nor wash-off is added.
                        if (production != null)
                        {
                            var samples = production.GetBestDataSamples(startTime, endTime).ToList();
                            var intervalSamples = new List<DataSample<double>>();

                            // On a cold start the stored build-up at startTime replaces any
                            // production samples at or before startTime, so the run starts with
                            // that amount.
                            if (coldStart)
                            {
                                var buildup = hydrologicModel.GetPollutantBuildUpSerie(daSub.Area, pollutant);

                                if (buildup != null)
                                {
                                    var value = buildup.GetValidDataSample(startTime);

                                    if (value != null)
                                    {
                                        samples = samples.Where(e => e.Time > startTime).ToList();

                                        samples.Insert(0, InfluxDataSampleHelper.CreateRaw(startTime, value.Value));
                                    }
                                }
                            }

                            for (var i = 0; i < samples.Count; i++)
                            {
                                var sample = samples[i];
                                // The last sample's interval runs to endTime.
                                var intervalEnd = endTime;

                                // Quantity per unit of subcatchment area, turned below into a
                                // daily rate over the sample's interval. E.g. 10 over area 2
                                // across 43200 s gives 5 / 43200 * 86400 = 10 per day.
                                var quantityByArea = sample.Value / driverSubCatchment.Area;

                                if (i + 1 < samples.Count)
                                {
                                    intervalEnd = samples[i + 1].Time;
                                }

                                var timeDiff = (intervalEnd - sample.Time).TotalSeconds;

                                // Samples at or after their successor time (or endTime) carry zero
                                // length and are dropped.
                                if (timeDiff > 0)
                                {
                                    quantityByArea /= timeDiff;
                                    quantityByArea *= TimeSpan.FromDays(1).TotalSeconds;

                                    var fromSample = sample.DuplicateWithValue(quantityByArea);

                                    intervalSamples.Add(fromSample);
                                    // Two points per interval make a step: the rate holds until
                                    // one second before the next sample.
                                    intervalSamples.Add(InfluxDataSampleHelper.CreateRaw(intervalEnd.AddSeconds(-1), quantityByArea));
                                }
                            }

                            if (intervalSamples.Count > 0)
                            {
                                if (!project.TimeSeries.Any(e => e.NameId == serieName))
                                {
                                    project.AddSerie(serieName, intervalSamples.ToArray());
                                }

                                // External build-up reads the per-area rate from the series; the
                                // large maximum is there so build-up is not capped.
                                var buildUp = new BuildUp
                                {
                                    Function = "EXT",
                                    Normalizer = "AREA",
                                    MaxBuildUp = 9999999999999,
                                    Coeff2 = 1.0,
                                    Coeff3 = serieName,
                                    Pollutant = pollutant.Name,
                                    LandUse = landUseName,
                                };

                                project.BuildUps.Add(buildUp);
                            }

                            // Default exponential wash-off, replaced by the model's settings for
                            // this pollutant when they exist.
                            var washOff = new WashOff
                            {
                                Function = "EXP",
                                BMPEfficiency = 0,
                                CleaningEfficiency = 0,
                                Coefficient = 0.7,
                                Exponent = 1.8,
                                Pollutant = pollutant.Name,
                                LandUse = landUseName,
                            };

                            // At most one wash-off setting per pollutant is allowed; duplicates
                            // throw.
                            var existingWashOff = hydrologicModel.WashOffs.SingleOrDefault(e => e.Pollutant != null && e.Pollutant.Id == pollutant.Id);

                            if (existingWashOff != null)
                            {
                                washOff.Function = existingWashOff.Function.ToString();
                                washOff.BMPEfficiency = existingWashOff.BMPEfficicency;
                                washOff.CleaningEfficiency = existingWashOff.CleaningEfficiency;
                                washOff.Coefficient = existingWashOff.Coefficient;
                                washOff.Exponent = existingWashOff.Exponent;
                            }

                            project.WashOffs.Add(washOff);
                        }
                    }
                }
            }
        }
    }
}
