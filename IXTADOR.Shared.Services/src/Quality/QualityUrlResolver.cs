/*
 * Builds the relative service paths for QA/QC box metadata at the project, borehole and box
 * levels. Only the borehole-level and box-level identifiers appear in the lower two paths.
 */
namespace IXTADOR.Shared.Services.Quality
{
    public static class QualityUrlResolver
    {
        public static string GetProjectQAQCMetadatakUrl(string projectId)
        {
            return string.Format("/boxmetadata/v1/project/{0}/qaqc/box", projectId);
        }

        public static string GetBoreholeQAQCMetadatakUrl(string projectId, string boreholeId)
        {
            return string.Format("/boxmetadata/v1/borehole/{0}/qaqc/box", boreholeId);
        }

        public static string GetBoxQAQCMetadatakUrl(string projectId, string boreholeId, string boxId)
        {
            // For example, boreholeId "B1" and boxId "7" give
            // "/boxmetadata/v1/borehole/B1/qaqc/box/7".
            return string.Format("/boxmetadata/v1/borehole/{0}/qaqc/box/{1}", boreholeId, boxId);
        }
    }
}
