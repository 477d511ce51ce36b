/*
 * SWMM model execution record whose run folder sits under the model's directory and is named by
 * its Id. Its SWMM run type is stored in and restored from an XML attribute beside the base
 * class's extra information.
 */
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace FendaVia.Influx.Swmm.Execution
{
    public class SwmmHydraulicModelExecution : Influx.Model.Hydraulic.Execution.HydraulicModelExecution<Influx.Model.Hydraulic.HydraulicModel>
    {
        private const string DirectoryName = "Swmm";
        private const string RunTypePropertyName = "SwmmRunType";
        public SwmmHydraulicModelExecution() : base(DirectoryName)
        {
        }

        public SwmmRunType RunType { get; set; }

        public override string RunDirectory 
        {
            get
            {
                // The Id is padded to eight digits, so Id 42 gives the folder "00000042"; larger
                // ids keep all their digits.
                return Path.Combine(SwmmEnvironment.GetModelDirectory(Model.Name), string.Format(CultureInfo.CurrentCulture, "{0:00000000}", Id));
            }
        }

        public override void SerializeExtraInformation(XElement element)
        {
            base.SerializeExtraInformation(element);
            element.AddAttribute(RunTypePropertyName, RunType);
        }

        public override void DeserializeExtraInformation(XElement element)
        {
            base.DeserializeExtraInformation(element);
            // If the element has no run type attribute, RunType keeps its current value.
            if (element.Attribute(RunTypePropertyName) != null)
            {
                RunType = element.Attribute(RunTypePropertyName)!.Value.GetEnumValue<SwmmRunType>();
            }
        }
    }
}
