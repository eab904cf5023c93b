using System.Collections.Generic;

namespace IXTADOR.Shared.Services.ClientResources.DataTransferObjects
{
    /// <summary>
    /// A tutorial or web link listed by clientresources/v1/resources.
    /// </summary>
    public class WebResource
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public string ImgUrl { get; set; }

        public string ResourceUrl { get; set; }

        public int DisplayOrder { get; set; }

        public string ResourceType { get; set; }

        /// <summary>
        /// Address of the server the resource is served from.
        /// </summary>
        public string BaseServerUrl { get; set; }

        /// <summary>
        /// Feature roles the resource is aimed at.
        /// </summary>
        public List<string> TargetedRoles { get; set; } = new List<string>();
    }
}
