/*
 * Creates the time series that a SWMM model's settings switch on but that the model does not hold
 * yet, in three passes for subcatchments, nodes and links. Single series are created only when
 * their flag is set and the property is null. Per-pollutant series are looked up by a generated
 * localized name and added only when no series with that name exists. Each new series is a
 * key/value table with a model table source and the model as parent, and gets the Quantity entity
 * whose mnemonic matches a StandardQuantities member. Calling it again leaves existing series
 * untouched, as long as the current culture produces the same names.
 */
namespace FendaVia.Influx.Swmm.Configuration
{
    using Hydraulic.Entities.TimeSeries;
    using Influx.TimeSeries;
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Swmm.Entities;
    using System.Linq;

    /// <summary>
    /// SWMM model service
    /// </summary>
    /// <seealso cref="FendaVia.Influx.Swmm.Configuration.ISwmmModelService" />
    internal class SwmmModelService : ISwmmModelService
    {
        /// <summary>
        /// Gets the name of the washoff concentration.
        /// </summary>
        /// <param name="pollutantName">Name of the pollutant.</param>
        /// <returns></returns>
        public static string GetWashoffConcentrationName(string pollutantName)
        {
            // The name is the localized label, " - ", then the pollutant name, so pollutant "TSS"
            // gives "<label> - TSS". The lookup in CreateSubcatchmentPollutantsSeries matches this
            // exact string. If the format or the current culture changes, existing series are no
            // longer found and a second series is added.
            return $"{LocalizableString.FromFormatCurrentCulture(SwmmResources.WashoffConcentration)} - {pollutantName}";
        }

        /// <summary>
        /// Gets the name of the pollutant concentration.
        /// </summary>
        /// <param name="pollutantName">Name of the pollutant.</param>
        /// <returns></returns>
        public static string GetPollutantConcentrationName(string pollutantName)
        {
            // Node and link concentration series share this naming, so both lookups depend on it
            // staying stable in the same way as the washoff name.
            return $"{LocalizableString.FromFormatCurrentCulture(SwmmResources.PollutantConcentration)} - {pollutantName}";
        }

        /// <summary>
        /// Generate the series for the SWMM model from the settings
        /// </summary>
        /// <param name="swmmModel">The SWMM model.</param>
        /// <param name="context">The Influx context</param>
        public void GenerateSeriesFromSettings(SwmmModel swmmModel, IInfluxEntitySaveChangesContext context)
        {
            // The three passes touch disjoint properties and do not depend on each other. The
            // context is read only to resolve quantities and is never written here.
            CreateSubcatchmentPollutantsSeries(swmmModel, context);
            CreateNodePollutantsSeries(swmmModel, context);
            CreateLinkPollutantsSeries(swmmModel, context);
        }

        private void CreateSubcatchmentPollutantsSeries(SwmmModel swmmModel, IInfluxEntitySaveChangesContext context)
        {
            // The null check keeps an existing series and its data instead of replacing it.
            // Turning a flag off never removes a series that was already created.
            if (swmmModel.IsRainfallRateEnabled && swmmModel.SubcatchmentRainfallRateTimeSeries == null)
            {
                string seriesName = LocalizableString.FromFormatCurrentCulture(SwmmResources.IsRainfallRateEnabled);
                swmmModel.SubcatchmentRainfallRateTimeSeries = InitKeyValueTableTimeSeries(seriesName, swmmModel);
                AssignQuantity(swmmModel.SubcatchmentRainfallRateTimeSeries, StandardQuantities.RAINFALL_INTENSITY, context);
            }

            if (swmmModel.IsRunoffFlowEnabled && swmmModel.SubcatchmentRunoffFlowTimeSeries == null)
            {
                string seriesName = LocalizableString.FromFormatCurrentCulture(SwmmResources.IsRunoffFlowEnabled);
                swmmModel.SubcatchmentRunoffFlowTimeSeries = InitKeyValueTableTimeSeries(seriesName, swmmModel);
                AssignQuantity(swmmModel.SubcatchmentRunoffFlowTimeSeries, StandardQuantities.FLOW_RATE, context);
            }

            var subcatchmentPollutantSettings = swmmModel.SubCatchmentPollutantSettings;
            // Settings whose concentration flag is off are skipped, and any series created for
            // them earlier stays in the collection.
            foreach (WashoffVariableSetting pollutantSetting in subcatchmentPollutantSettings)
            {
                string seriesName;
                if (pollutantSetting.IsWashoffConcentrationEnabled)
                {
                    seriesName = GetWashoffConcentrationName(pollutantSetting.PollutantName);
                    // Names are compared with exact, case-sensitive string equality.
                    // SingleOrDefault throws if two series in the collection already share this
                    // name. Two settings with the same pollutant name yield one series, because
                    // the second finds the one the first added.
                    if (swmmModel.SubcatchmentPollutantsTimeSeries.SingleOrDefault(ts => ts.Name == seriesName) == null)
                    {
                        var timeSeries = InitKeyValueTableTimeSeries(seriesName, swmmModel);
                        AssignQuantity(timeSeries, StandardQuantities.GENERIC_CONCENTRATION, context);
                        swmmModel.SubcatchmentPollutantsTimeSeries.Add(timeSeries);
                    }
                }
            }
        }

        private void CreateNodePollutantsSeries(SwmmModel swmmModel, IInfluxEntitySaveChangesContext context)
        {
            if (swmmModel.IsWaterDepthEnabled && swmmModel.LevelTimeSeries == null)
            {
                string seriesName = LocalizableString.FromFormatCurrentCulture(SwmmResources.IsWaterDepthEnabled);
                swmmModel.LevelTimeSeries = InitKeyValueTableTimeSeries(seriesName, swmmModel);
                AssignQuantity(swmmModel.LevelTimeSeries, StandardQuantities.FREE_SURFACE_ELEVATION, context);
            }

            if (swmmModel.IsStoredWaterVolumeEnabled && swmmModel.NodeStoredWaterVolumeTimeSeries == null)
            {
                string seriesName = LocalizableString.FromFormatCurrentCulture(SwmmResources.IsStoredWaterVolumeEnabled);
                swmmModel.NodeStoredWaterVolumeTimeSeries = InitKeyValueTableTimeSeries(seriesName, swmmModel);
                AssignQuantity(swmmModel.NodeStoredWaterVolumeTimeSeries, StandardQuantities.STORED_VOLUME, context);
            }

            var nodePollutantSettings = swmmModel.NodePollutantSettings;
            foreach (PollutantVariableSetting pollutantSetting in nodePollutantSettings)
            {
                string seriesName;
                if (pollutantSetting.IsPollutantsConcentrationEnabled)
                {
                    seriesName = GetPollutantConcentrationName(pollutantSetting.PollutantName);
                    // Same lookup rule as the subcatchment washoff series: an exact name match,
                    // with a throw if the name is already duplicated.
                    if (swmmModel.NodePollutantsTimeSeries.SingleOrDefault(ts => ts.Name == seriesName) == null)
                    {
                        var timeSeries = InitKeyValueTableTimeSeries(seriesName, swmmModel);
                        AssignQuantity(timeSeries, StandardQuantities.GENERIC_CONCENTRATION, context);
                        swmmModel.NodePollutantsTimeSeries.Add(timeSeries);
                    }
                }
            }
        }

        private void CreateLinkPollutantsSeries(SwmmModel swmmModel, IInfluxEntitySaveChangesContext context)
        {
            if (swmmModel.IsFlowEnabled && swmmModel.FlowTimeSeries == null)
            {
                string seriesName = LocalizableString.FromFormatCurrentCulture(SwmmResources.IsFlowEnabled);
                swmmModel.FlowTimeSeries = InitKeyValueTableTimeSeries(seriesName, swmmModel);
                AssignQuantity(swmmModel.FlowTimeSeries, StandardQuantities.FLOW_RATE, context);
            }

            if (swmmModel.IsSpeedEnabled && swmmModel.SpeedTimeSeries == null)
            {
                string seriesName = LocalizableString.FromFormatCurrentCulture(SwmmResources.IsSpeedEnabled);
                swmmModel.SpeedTimeSeries = InitKeyValueTableTimeSeries(seriesName, swmmModel);
                AssignQuantity(swmmModel.SpeedTimeSeries, StandardQuantities.KINEMATIC_VISCOSITY, context);
            }

            if (swmmModel.IsVolumeEnabled && swmmModel.VolumeTimeSeries == null)
            {
                string seriesName = LocalizableString.FromFormatCurrentCulture(SwmmResources.IsVolumeEnabled);
                swmmModel.VolumeTimeSeries = InitKeyValueTableTimeSeries(seriesName, swmmModel);
                AssignQuantity(swmmModel.VolumeTimeSeries, StandardQuantities.STORED_VOLUME, context);
            }

            if (swmmModel.IsCapacityEnabled && swmmModel.LinkCapacityTimeSeries == null)
            {
                string seriesName = LocalizableString.FromFormatCurrentCulture(SwmmResources.IsCapacityEnabled);
                swmmModel.LinkCapacityTimeSeries = InitKeyValueTableTimeSeries(seriesName, swmmModel);
                AssignQuantity(swmmModel.LinkCapacityTimeSeries, StandardQuantities.DENSITY, context);
            }

            var linkPollutantSettings = swmmModel.LinkPollutantSettings;
            foreach (PollutantVariableSetting pollutantSetting in linkPollutantSettings)
            {
                string seriesName;
                if (pollutantSetting.IsPollutantsConcentrationEnabled)
                {
                    seriesName = GetPollutantConcentrationName(pollutantSetting.PollutantName);
                    // Link series are checked against the link collection only, so a node and a
                    // link can each hold a series with the same name.
                    if (swmmModel.LinkPollutantsTimeSeries.SingleOrDefault(ts => ts.Name == seriesName) == null)
                    {
                        var timeSeries = InitKeyValueTableTimeSeries(seriesName, swmmModel);
                        AssignQuantity(timeSeries, StandardQuantities.GENERIC_CONCENTRATION, context);
                        swmmModel.LinkPollutantsTimeSeries.Add(timeSeries);
                    }
                }
            }
        }

        /// <summary>
        /// The series is not registered with the context here. It becomes reachable only through
        /// the model property or collection it is assigned to by the caller.
        /// </summary>
        private KeyValueTableTimeSeries InitKeyValueTableTimeSeries(string seriesName, SwmmModel model)
        {
            return new KeyValueTableTimeSeries
            {
                Name = seriesName,
                Source = new ModelTableDataSource(),
                Parent = model
            };
        }

        /// <summary>
        /// Assign the quantity in the series
        /// </summary>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="quantity">The quantity.</param>
        /// <param name="context">The Influx context</param>
        private void AssignQuantity<T>(TimeSeriesBase<T> timeSeries, StandardQuantities quantity, IInfluxEntitySaveChangesContext context)
        {
            // GetName returns the member's identifier, so FLOW_RATE becomes the mnemonic
            // "FLOW_RATE".
            var mnemonic = System.Enum.GetName(typeof(StandardQuantities), quantity);
            // If no Quantity has that mnemonic, the series' Quantity is set to null. More than one
            // match throws.
            timeSeries.Quantity = context.GetEntities<Quantity>().SingleOrDefault(a => a.Mnemonic == mnemonic);
        }
    }
}
