namespace IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects
{
    public class AnnotationGroupInstance
    {
        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }
        public string AnnotationGroupId { get; set; }
    }
}
