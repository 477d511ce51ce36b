/*
 * Turns raw rain samples into a regular series of per-hour rates on the query's step grid; a
 * derived class supplies the raw samples and GetSamples resamples them. For each step from Start
 * to End, the valid samples inside the step are summed and scaled to an hourly rate. A step with
 * no samples repeats the last rate while still before the expected next sample, and gives zero
 * after it. An empty raw set yields an empty series.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s;
using FendaVia.Influx.Enumeration;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Swmm.Tasks
{
    internal abstract class RainLineDataSource : ILineDataSource
    {
        protected abstract DataSample<double>[] GetSamplesBeforeResampling(SwmmTimeQueryOptions queryOptions, CancellationToken cancellationToken);

        public DataSample<double>[] GetSamples(SwmmTimeQueryOptions queryOptions, CancellationToken cancellationToken)
        {
            return GetResampledAsIntensitySamples(this.GetSamplesBeforeResampling(queryOptions, cancellationToken), queryOptions, cancellationToken).ToArray();
        }

        private List<DataSample<double>> GetResampledAsIntensitySamples(DataSample<double>[] samples, SwmmTimeQueryOptions timeQueryOptions, CancellationToken cancellationToken)
        {
            // The step is cut to whole seconds before this zero check, so a sub-second step counts
            // as zero.
            ValidationHelper.IsNotZero((int)timeQueryOptions.Step.TotalSeconds);
            List<DataSample<double>> result = new();
            var start = timeQueryOptions.Start;
            var end = timeQueryOptions.End;
            TimeSpan step = timeQueryOptions.Step;
            double? lastValue = null;
            DateTime? firstValueDate = null;
            var resultTimeSeries = new List<DataSample<double>>();

            if (samples.Length != 0)
            {
                DateTime stepDate = start;
                // Scales a sum per step to a rate per hour: a 5-minute step gives 3600 / 300 = 12.
                double stepFactor = TimeSpan.FromHours(1).TotalSeconds / step.TotalSeconds;

                // End is inclusive, so one hour with 15-minute steps yields five points.
                while (stepDate <= end)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    DateTime stepEndDate = stepDate.Add(step);
                    DataSample<double>[] stepSamples = samples.Where(e => e.IsValidAndNotMissing() && e.Time >= stepDate && e.Time < stepEndDate).ToArray();
                    // The first valid sample at or after this step's end marks where data resumes;
                    // firstValueDate keeps it for filling the gaps below.
                    DataSample<double>? nextValidValue = samples.Where(e => e.IsValidAndNotMissing()).FirstOrDefault(e => e.Time >= stepEndDate);
                    if (stepSamples.Length != 0)
                    {
                        if (nextValidValue is not null)
                        {
                            firstValueDate = nextValidValue.Time;
                            // If the next sample lies more than one step past this step's end, the
                            // sum is spread over the whole span up to it. With a 10-minute step at
                            // 00:00 and the next sample at 00:30, the factor is 3600 / 1800 = 2
                            // instead of 6.
                            if (nextValidValue.Time > stepEndDate.Add(step))
                            {
                                stepFactor = (3600 / (nextValidValue.Time - stepDate).TotalSeconds);
                            }
                            else
                            {
                                stepFactor = 3600 / step.TotalSeconds;
                            }
                        }
                        else
                        {
                            //If there is no next valid value, we'll assume that the data ends here (continuity)
                            var orderedValues = samples.Where(e => e.IsValidAndNotMissing() && e.Time <= stepDate).ToList();
                            if (orderedValues.Count >= 2)
                            {
                                // With no later sample, the next sample time is projected from the
                                // spacing of the last two samples at or before this step: samples
                                // at 00:50 and 01:00 give 01:10.
                                orderedValues = orderedValues.OrderByDescending(e => e.Time).Take(2).ToList();
                                TimeSpan delta = orderedValues[0].Time - orderedValues[1].Time;
                                firstValueDate = orderedValues[0].Time + delta;
                            }
                            else if (orderedValues.Count == 1)
                            {
                                //If there is only one value then we assume it's done and adjust it within the timeOption step size
                                firstValueDate = orderedValues[0].Time + step;
                            }
                        }
                        // When no later sample exists, stepFactor keeps its value from an earlier
                        // step, or its starting value of 3600 / step.
                        var val = stepSamples.Sum(e => e.Value) * stepFactor;
                        lastValue = val;
                        resultTimeSeries.Add(InfluxDataSampleHelper.CreateRaw(stepDate, val));
                    }
                    else if (lastValue.HasValue && firstValueDate.HasValue)
                    {
                        // Empty steps before the expected next sample repeat the last rate, which
                        // bridges runs of invalid values; once past it, the series falls to zero.
                        if (stepDate < firstValueDate.Value)
                        {
                            // We are between two valid values (after filtering),
                            // so we took the value of the previous step of the same duration.
                            // This allows us to be continuous in ramps of invalid values (e.g. "-255.000000")
                            // but to still have 0 when we get to a large gap where there are no values (e.g. the sliding cumulative values).
                            resultTimeSeries.Add(InfluxDataSampleHelper.CreateRaw(stepDate, lastValue.Value));
                        }
                        else
                        {
                            resultTimeSeries.Add(InfluxDataSampleHelper.CreateRaw(stepDate, 0d));
                        }
                    }
                    else
                    {
                        // An empty step gives zero if no rate has been computed yet or no next
                        // sample time is known.
                        resultTimeSeries.Add(InfluxDataSampleHelper.CreateRaw(stepDate, 0d));
                    }

                    stepDate = stepEndDate;
                }

                result = resultTimeSeries;
            }

            return result;
        }
    }
}
