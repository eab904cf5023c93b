using System.Collections.Generic;

namespace IXTADOR.Shared.Services.ClientResources.DataTransferObjects
{
    /// <summary>
    /// The body saved for a borehole group; the lowercase names are the JSON fields.
    /// </summary>
    public class BoreholeGroupsSaveDeleteFormat
    {
        public string _id { get; set; }

        public string title { get; set; }

        public string projectId { get; set; }

        public List<BoreholeGroups.GroupBorehole> boreholes { get; set; }

        public string description { get; set; }

        public string keywords { get; set; }
    }
}
