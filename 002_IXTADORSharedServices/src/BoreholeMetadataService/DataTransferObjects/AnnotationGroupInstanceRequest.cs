namespace IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects
{
    public class AnnotationGroupInstanceRequest
    {
        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }
        public string AnnotationGroupId { get; set; }
        public string VersionId { get; set; }
    }
}
