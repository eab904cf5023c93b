namespace IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects
{
    public class AnnotationInstance
    {
        public string _id { get; set; }
        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }
        public string AnnotationGroupId { get; set; }
    }
}
