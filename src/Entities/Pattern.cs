using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// Represents a Pattern in the Swmm entity.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.Pattern ) )]
    public class Pattern : InfluxEntity, ISwmmEntity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Pattern"/> class.
        /// </summary>
        public Pattern()
        {
            this.Values = new Collection<double>();
        }

        /// <summary>
        /// The pattern unique identifier.
        /// </summary>
        [ConfigurationPersistable]
        public string UniqueIdentifier { get; set; }

        /// <summary>
        /// The type of time series pattern.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.PatternType ) )]
        public PatternType PatternType { get; set; }
        
        /// <summary>
        /// One or more pattern factors that act as multipliers on a base value. The actual number of factors depends on the type of time series pattern used. Hourly patterns require 24 factors, Daily and Monthly patterns require 7 and 12 factors respectively.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.PatternValues ) )]
        public Collection<double> Values { get; set; }

        /// <summary>
        /// Validation override, checks if the count of the values is correct.
        /// </summary>
        /// <param name="context">The validation context.</param>
        protected override void OnValidate(IObjectValidationContext context)
        {
            // Base checks run first, so the count check below adds its error next to theirs rather
            // than in place of them.
            base.OnValidate(context);

            var expectedValues = 0;

            // Any pattern type with no case here throws NotSupportedException from validation
            // instead of adding an error, so a new PatternType member needs a case with its factor
            // count.
            switch (this.PatternType)
            {
                case PatternType.DAILY:
                    expectedValues = 7;
                    break;
                case PatternType.MONTHLY:
                    expectedValues = 12;
                    break;
                case PatternType.HOURLY:
                // WEEKEND falls through to HOURLY and expects the same 24 factors, one per hour of
                // the day.
                case PatternType.WEEKEND:
                    expectedValues = 24;
                    break;
                default:
                    throw new NotSupportedException();
            }

            // A null collection is reported like a wrong count, so validation never throws here.
            // For example, a MONTHLY pattern holding 7 factors gets one error naming 12 and
            // MONTHLY.
            if ( this.Values == null || this.Values.Count != expectedValues )
            {
                context.AddError( new ObjectValidationError(ObjectValidationErrorType.Unspecified, StringHelper.FormatInvariantCulture(SwmmResources.IncorrectValueNumber, expectedValues, this.PatternType.ToString())));
            }
        }
    }
}
