using System.Collections.Generic;

namespace IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects
{
    public class AnnotationGroupInstanceVersion
    {
        public IEnumerable<AnnotationInstance> Annotations { get; set; }
    }
}
