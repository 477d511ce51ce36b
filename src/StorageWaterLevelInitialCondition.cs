/*
 * Holds one named water level initial condition for a storage and validates itself through the
 * contextual validation interface. It reports a missing name, a missing input, or an input without
 * any time series as errors.
 */
using FendaVia.Em2s;
using System.ComponentModel.DataAnnotations;
using Em2sConfiguration = FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Swmm
{
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.StorageWaterLevelInitialCondition))]
    [DataContract(Namespace = Consts.DataContractNamespace)]
    public class StorageWaterLevelInitialCondition : IContextualValidatableObject
    {
        /// <summary>
        /// A fresh instance already owns an empty input. Validating it therefore reports the
        /// missing name and the empty time series list, but not a missing input.
        /// </summary>
        public StorageWaterLevelInitialCondition()
        {
            StorageWaterLevelInput = new StorageWaterLevelInitialConditionInput();
        }

        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Name))]
        [Em2sConfiguration.ConfigurationPersistable]
        [DataMember]
        public string? Name { get; set; }

        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.StorageWaterLevelInput))]
        [Em2sConfiguration.ConfigurationPersistable]
        [DataMember(Name = nameof(StorageWaterLevelInput))]
        [Required]
        public StorageWaterLevelInitialConditionInput? StorageWaterLevelInput { get; set; }

        /// <summary>
        /// Each check adds its own error, so several can be reported together. A missing input ends
        /// validation early, because the following check must read its Inputs.
        /// </summary>
        public void Validate(IObjectValidationContext context)
        {
            if (string.IsNullOrEmpty(Name))
            {
                context.AddError(
                        new ObjectValidationError(ObjectValidationErrorType.Error, SwmmResources.NamesRequired));
            }

            if (StorageWaterLevelInput is null)
            {
                context.AddError(
                        new ObjectValidationError(ObjectValidationErrorType.Error,
                            SwmmResources.StorageWaterLevelInputRequired));
                return;
            }

            if (!StorageWaterLevelInput.Inputs.Any())
            {
                context.AddError(
                        new ObjectValidationError(ObjectValidationErrorType.Error,
                            SwmmResources.StorageWaterLevelInputTimeSeriesRequired));
            }
        }
    }
}
