/*
 * Holds a project's hierarchy as plain settable properties: a project owns boreholes, and each
 * borehole owns boxes. Every level carries its string ID plus a nested object holding its legacy
 * integer ID.
 */
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.ClientResources
{
    public class ProjectTree
    {
        public string ClientId { get; set; }
        public string ProjectId { get; set; }
        public List<Borehole> Boreholes { get; set; } 
        public ProjectLegacyData LegacyData { get; set; }

        public class ProjectLegacyData
        {
            public int ProjectID { get; set; }
        }

        /// <summary>
        /// Inside ProjectTree, the name Borehole means this nested class, not the Borehole type
        /// returned by the borehole read model.
        /// </summary>
        public class Borehole
        {
            public string BoreholeId { get; set; }
            public List<Box> Boxes { get; set; } 
            public LegacyBoreholeData LegacyData { get; set; }

            public class LegacyBoreholeData
            {
                public int BoreholeID { get; set; }
            }
        }

        public class Box
        {
            public string BoxId { get; set; }
            public LegacyBoxData LegacyData { get; set; }

            public class LegacyBoxData
            {
                public int BoxesID { get; set; }
            }
        }
    }


}
