namespace FendaVia.Influx.Swmm.Project.Model;

using FendaVia.Influx.Swmm;

using System.Globalization;

public class WashOff : SwmmObject
{
    public WashOff()
    {
    }

    /// <summary>
    /// Fields are read by position: land use, pollutant, function, coefficient, exponent, cleaning
    /// efficiency, BMP efficiency; a line with fewer than seven properties throws.
    /// </summary>
    public WashOff(ProjectLine line)
        : this()
    {
        this.LandUse = line.Properties[0];
        this.Pollutant = line.Properties[1];
        this.Function = line.Properties[2];
        // Numbers are parsed with the invariant culture, so a comma decimal separator fails here.
        this.Coefficient = SwmmParser.ParseDouble(line.Properties[3]);
        this.Exponent = SwmmParser.ParseDouble(line.Properties[4]);
        this.CleaningEfficiency = SwmmParser.ParseDouble(line.Properties[5]);
        this.BMPEfficiency = SwmmParser.ParseDouble(line.Properties[6]);
    }

    public string LandUse { get; set; }

    public string Pollutant { get; set; }

    public string Function { get; set; }

    public double Coefficient { get; set; }

    public double Exponent { get; set; }

    public double CleaningEfficiency { get; set; }

    public double BMPEfficiency { get; set; }

    /*Landuse:	Name of the Landuse category assigned to the land cover
Pollutant:	Name of the pollutant whose wash-off is defined by the object
Function:	Wash-off function type
Coefficient:	Wash-off coefficient (c1)
Exponent:	Wash-off exponent (c2)
Cleaning Efficiency:	Street cleaning removal efficiency (percent)
BMP Efficiency:	BMP wash-off removal efficiency (percent)*/
    public override string ToString()
    {
        // Writes the seven fields tab-separated in the same order the constructor reads them, so a
        // written line can be read back.
        return SwmmParser.FormatParameters(this.LandUse, this.Pollutant, this.Function, this.Coefficient.ToString(CultureInfo.InvariantCulture), this.Exponent.ToString(CultureInfo.InvariantCulture), this.CleaningEfficiency.ToString(CultureInfo.InvariantCulture), this.BMPEfficiency.ToString(CultureInfo.InvariantCulture));
    }
}
