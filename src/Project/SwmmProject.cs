/*
 * Holds the sections of a SWMM project as settable properties, with no logic of its own;
 * ProjectWriter and QualityWriter read it and write a section for most non-null properties.
 */
using System;
using System.Collections.Generic;
using FendaVia.Influx.Swmm.Project.Model;

namespace FendaVia.Influx.Swmm.Project
{
    public class SwmmProject
    {
        public SwmmProject() { }

        /// <summary>
        /// The path that ProjectWriter overwrites with the serialized project.
        /// </summary>
        public String InputFile { get; set; }

        /// <summary>
        /// The path QualityWriter writes to; ProjectWriter links it in the title only when this
        /// file exists.
        /// </summary>
        public String QualityFile { get; set; }

        public Title Title { get; set; }

        public Options Options { get; set; }

        public List<Model.File> Files { get; set; }

        public Model.Report Report { get; set; }

        /// <summary>
        /// Mixed node subtypes, which ProjectWriter splits into JUNCTIONS, OUTFALLS, DIVIDERS and
        /// STORAGE by runtime type.
        /// </summary>
        public List<Node> ProjectNodes { get; set; }

        public List<Link> ProjectLinks { get; set; }

        public BaseSerie[] ProjectSeries { get; set; }

        public List<Pattern> Patterns { get; set; }

        /// <summary>
        /// ProjectWriter may assign a FileReference to these series when exporting them to a
        /// folder.
        /// </summary>
        public List<TimeSerie> TimeSeries { get; set; }

        public List<Curve> Curves { get; set; }

        public Subcatchment[] Subcatchments { get; set; }

        public SubArea[] SubAreas { get; set; }

        public Infiltration[] Infiltrations { get; set; }

        public List<DWF> DWFs { get; set; }

        public List<Inflow> Inflows { get; set; }

        public Pollutant[] Pollutant { get; set; }

        public Losses[] Losses { get; set; }

        public ControlRule[] ControlRules { get; set; }

        public Transect[] Transects { get; set; }

        public XSection[] XSections { get; set; }

        public Coordinates[] Coordinates { get; set; }

        /// <summary>
        /// Uses the Coordinates type too, but is written to the VERTICES section.
        /// </summary>
        public Coordinates[] Vertices { get; set; }

        public List<LandUse> LandUses { get; set; }

        public List<BuildUp> BuildUps { get; set; }

        public List<Coverage> Coverages { get; set; }

        public Temperature Temperature { get; set; }

        public Evaporation Evaporation { get; set; }

        public List<WashOff> WashOffs { get; set; }

        public List<RainGauge> RainGauges { get; set; }

        public SnowPack[] SnowPacks { get; set; }

        public Treatment[] Treatments { get; set; }

        /// <summary>
        /// Written to the quality file, not to the input file, as are the Aerators.
        /// </summary>
        public WaterTemperature WaterTemperature { get; set; }

        public Aerator[] Aerators { get; set; }

        public SwmmTag[] Tags { get; set; }
    }
}
