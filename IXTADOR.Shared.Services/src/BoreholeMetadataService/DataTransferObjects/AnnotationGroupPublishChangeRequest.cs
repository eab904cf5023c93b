using System.Collections.Generic;

namespace IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects
{
    /// <summary>
    /// Names the annotation group whose borehole collections are published or unpublished.
    /// </summary>
    public class AnnotationGroupPublishChangeRequest
    {
        public string ProjectId { get; set; }

        public string AnnotationGroupId { get; set; }

        public List<string> BoreholeIds { get; set; }
    }
}
