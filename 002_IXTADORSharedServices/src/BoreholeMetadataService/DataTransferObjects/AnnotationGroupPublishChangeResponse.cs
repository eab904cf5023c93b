namespace IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects
{
    public class AnnotationGroupPublishChangeResponse
    {
    }
}
