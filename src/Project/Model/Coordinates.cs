namespace FendaVia.Influx.Swmm.Project.Model
{
    /// <summary>
    /// A [COORDINATES] or [VERTICES] line: Name X Y. X is the longitude and Y the latitude.
    /// </summary>
    public class Coordinates : SwmmObject
    {
        public Coordinates(ProjectLine line)
        {
            this.NameId = line.Name;
            this.Longitude = SwmmParser.ParseDouble(line.Properties[0], ProjectResources.FormatErrorOnDoubleParse);
            this.Latitude = SwmmParser.ParseDouble(line.Properties[1], ProjectResources.FormatErrorOnDoubleParse);
        }

        public Coordinates(string nameId, double latitude, double longitude)
        {
            this.NameId = nameId;
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        /// <summary>
        /// The Y value.
        /// </summary>
        public double Latitude { get; private set; }

        /// <summary>
        /// The X value.
        /// </summary>
        public double Longitude { get; private set; }

        public override string ToString()
        {
            return SwmmParser.FormatParameters(this.NameId, this.Longitude, this.Latitude);
        }
    }
}
