/*
 * Annotation kinds numbered from 1, so the default enum value of zero matches no member.
 */
namespace IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects
{
    public enum AnnotationTypeEnum
    {
        Boundary = 1,
        Linear = 2,
        Depth = 3,
    }
}
