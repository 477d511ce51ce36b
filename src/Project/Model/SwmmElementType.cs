namespace FendaVia.Influx.Swmm.Project.Model
{
    /// <summary>
    /// Object types of the [TAGS] section. Member names are the SWMM keywords, which SwmmTag
    /// writes back as they are.
    /// </summary>
    public enum SwmmElementType
    {
        GAGE,
        SUBCATCH,
        NODE,
        LINK,
        POLLUT,
        LANDUSE,
        TIMEPATTERN,
        CURVE,
        TSERIES,
        CONTROL,
        TRANSECT,
        AQUIFER,
        UNITHYD,
        SNOWMELT,
        SHAPE,
        LID
    }
}
