namespace IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects
{
    /// <summary>
    /// Names a borehole collection of an annotation group; VersionId, when set, one saved version.
    /// </summary>
    public class AnnotationGroupInstanceRequest
    {
        public string ProjectId { get; set; }

        public string BoreholeId { get; set; }

        public string AnnotationGroupId { get; set; }

        public string VersionId { get; set; }
    }
}
