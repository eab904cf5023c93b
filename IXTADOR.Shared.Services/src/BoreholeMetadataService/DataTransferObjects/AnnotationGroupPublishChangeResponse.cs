using System.Collections.Generic;

namespace IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects
{
    /// <summary>
    /// The borehole collections whose published state a publish or unpublish changed.
    /// </summary>
    public class AnnotationGroupPublishChangeResponse
    {
        public List<AnnotationGroupInstance> Boreholes { get; set; } = new List<AnnotationGroupInstance>();
    }
}
