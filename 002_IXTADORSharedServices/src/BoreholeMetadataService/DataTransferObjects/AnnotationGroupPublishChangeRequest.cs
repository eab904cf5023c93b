namespace IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects
{
    public class AnnotationGroupPublishChangeRequest
    {
        public string ProjectId { get; set; }
        public string AnnotationGroupId { get; set; }
    }
}
