/*
 * Lists five boundary data sources with explicit values zero through four.
 */
namespace IXTADOR.Shared.Services.Workspace.DataTransferObjects
{
    public enum BoundaryDataProviders
    {
        AnnotationZones = 0,
        CoreLog = 1,
        BoundaryReport = 2,
        Geology = 3,
        ScatterplotData = 4
    }
}
