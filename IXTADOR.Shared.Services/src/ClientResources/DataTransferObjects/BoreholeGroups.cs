using System.Collections.Generic;

namespace IXTADOR.Shared.Services.ClientResources.DataTransferObjects
{
    /// <summary>
    /// A named group of a project's boreholes (clientresources/v1/project/{projectId}/grouping).
    /// </summary>
    public class BoreholeGroups
    {
        public string _id { get; set; }

        public string ProjectId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Free text searched by the program's search.
        /// </summary>
        public string Keywords { get; set; }

        public List<GroupBorehole> Boreholes { get; set; } = new List<GroupBorehole>();

        /// <summary>
        /// One member of the group; the lowercase name is the JSON field.
        /// </summary>
        public class GroupBorehole
        {
            public string boreholeId { get; set; }
        }
    }
}
