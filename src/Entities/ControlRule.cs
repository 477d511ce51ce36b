/*
 * Abstract base for SWMM control rules. It keeps the rule body as a list of text lines. On export
 * it returns a read-only copy of those lines with a "RULE <Name>" header in front.
 */
namespace FendaVia.Influx.Swmm.Entities
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Influx.Entities;

    [DataContract(Namespace = Consts.DataContractNamespace, Name = "ControlRule")]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.ControlRule))]
    public abstract class ControlRule : InfluxEntity, ISwmmEntity
    {
        public ControlRule()
        {
            this.Rule = new List<string>();
        }

        [ConfigurationPersistable]
        public string UniqueIdentifier { get; set; }

        public List<string> Rule { get; set; }

        [ConfigurationPersistable]
        public int OrderPosition { get; private set; }

        public ReadOnlyCollection<string> ExportToSwmm()
        {
            var list = Rule.ToList();
            // The header goes into the copy, so Rule itself is never changed and repeated exports
            // do not stack headers. For example, Name "R1" with two body lines exports three
            // lines, the first being "RULE R1".
            list.Insert(0, string.Format(CultureInfo.CurrentCulture, "RULE {0}", Name));

            return new ReadOnlyCollection<string>(list);
        }
    }
}
