namespace IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects
{
    public class AnnotationGroupDefinition
    {
        public string _id { get; set; }
        public string ProjectId { get; set; }
    }
}
