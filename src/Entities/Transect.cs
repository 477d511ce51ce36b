using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Swmm.Entities
{
    /// <summary>
    /// The transect class.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/swmm/1.0.0")]
    [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.Transect ) )]
    public class Transect : InfluxEntity, ISwmmEntity
    {
        /// <summary>
        /// Initializes a new instance of the Transect class.
        /// </summary>
        public Transect()
        {
            // The collection is created here because the setter is private; lines can only be
            // added through AddTransectLine or the collection itself.
            this.Values = new Collection<string>();
        }

        /// <summary>
        /// The unique name of a transect in the model transect.
        /// </summary>
        [ConfigurationPersistable]
        public string UniqueIdentifier { get; set; }

        /// <summary>
        /// A series of transect descriptor lines. Those lines are strongly formatted as a text, see SWMM manual.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( SwmmResources ), nameof( SwmmResources.Values ) )]
        public Collection<string> Values { get; private set; }

        /// <summary>
        /// Add a new transect line to the collection of values.
        /// </summary>
        /// <param name="line">The line to add.</param>
        public void AddTransectLine(string line)
        {
            // Lines are kept in the order they are added and are not checked or parsed here, so
            // null, empty or duplicate lines are all kept.
            this.Values.Add(line);
        }
    }
}
