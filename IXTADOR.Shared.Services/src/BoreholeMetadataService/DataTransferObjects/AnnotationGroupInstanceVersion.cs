using System.Collections.Generic;

namespace IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects
{
    /// <summary>
    /// The annotations of a borehole collection, current or as saved under one version.
    /// </summary>
    public class AnnotationGroupInstanceVersion
    {
        public IEnumerable<AnnotationInstance> Annotations { get; set; }
    }
}
