/*
 * Groups pumps and exposes their combined availability as one computed time series. The
 * constructor binds that series to ComputeGroupAvailability, and OnInitializeDependencies declares
 * each pump's availability series as an input. Validation requires at least one pump. Saving
 * creates the stored series, named from the group name, if it does not exist yet. At any time the
 * group value is the sum of the available values of the pumps that have one.
 */
namespace FendaVia.Influx.Swmm.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Entities;
    using FendaVia.Influx.TimeSeries;

    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.PumpGroup))]
    public class PumpGroup : InfluxEntity
    {
        public PumpGroup()
        {
            this.PumpsDependencyCollection = new EntityCollection<Pump>();

            this.AvailabilityTimeSeriesReference = new ScalarTimeSeriesReference(true);
            // The series is computed rather than read from a source. Each value comes from
            // ComputeGroupAvailability at the requested time.
            this.AvailabilityTimeSeries = new ScalarTimeSeries(this.ComputeGroupAvailability);
        }

        public ScalarTimeSeries AvailabilityTimeSeries
        {
            get
            {
                return this.AvailabilityTimeSeriesReference.Instance;
            }

            set
            {
                this.AvailabilityTimeSeriesReference.Instance = value;
            }
        }

        public IList<Pump> PumpsDependency
        {
            get
            {
                return this.PumpsDependencyCollection.Collection;
            }
        }

        /// <summary>
        /// Gets or sets a reference to the time series.
        /// </summary>
        /// <value> The time series reference. </value>
        [DataMember(Name = nameof(AvailabilityTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.AvailabilityTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Available)]
        [RequiredEntityReference]
        private ScalarTimeSeriesReference AvailabilityTimeSeriesReference
        {
            get; set;
        }

        [DataMember(Name = nameof(PumpsDependency))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.PumpsDependencyCollection))]
        private EntityCollection<Pump> PumpsDependencyCollection
        {
            get; set;
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);

            // Each pump's availability series is registered as an input, matching the list that
            // ComputeGroupAvailability reads samples from.
            dependencies.RegisterNonNullTimeSeriesOrDisable(this.AvailabilityTimeSeries, this.PumpsDependency.Select((e) => e.AvailabilityTimeSeries).ToArray());
        }

        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);
            // An empty pump list is a validation error, since with no pumps every computed value
            // would be missing.
            context.CheckCollectionIsNotEmpty(this, this.PumpsDependencyCollection);
        }

        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);

            // For example, a group named "North" gets a series named with the
            // AvailabilityTimeSeries resource text followed by " North".
            this.AvailabilityTimeSeriesReference.CreateTimeSeriesIfNotExists((ts) => { ts.Name = $"{SwmmResources.AvailabilityTimeSeries} {this.Name}"; });
        }

        private DataSample<double> ComputeGroupAvailability(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
        {
            var availabilities = this.PumpsDependency.Select((e) => e.AvailabilityTimeSeries)
                                     .Select((ts) => dataSamples.GetNonMissingOrNull(ts, time))
                                    .ToList();

            // Pumps with no usable sample at this time are left out of the sum rather than counted
            // as zero. If none remain, the result is a missing sample.
            var availabilitiesWithValue = availabilities.Where((v) => v.IsNotMissing()).ToList();

            if (availabilitiesWithValue.Count == 0)
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            // Quality is marked estimated when some pumps lack a value. With three pumps at 1, 1
            // and missing, the value is 2 and it is flagged estimated. Validity is merged from the
            // contributing samples only.
            var quality = availabilitiesWithValue.ComputeDefaultDataSampleQualityMethod().WithEstimated(availabilities.Count != availabilitiesWithValue.Count);

            return InfluxDataSampleHelper.CreateRaw(time, availabilitiesWithValue.Sum(v => v.Value), availabilitiesWithValue.GetMergedValidity(), quality);
        }
    }
}
