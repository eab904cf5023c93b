/*
 * Builds relative service paths for lock endpoints by joining the given ids into fixed path
 * templates, with no encoding or checks on the ids.
 */
namespace IXTADOR.Shared.Services.Locks
{
    internal static class LockUrlResolver
    {
        /// <summary>
        /// "b7" gives "filemanagement/v1/imageproduct/box/b7/boxmask/lock"; the unlock path below
        /// is this path plus "/release".
        /// </summary>
        public static string GeMaskingLockUrl(string boxId)
        {
            return "filemanagement/v1/imageproduct/box/" +
                    boxId + "/boxmask/lock";
        }

        public static string GeMaskingUnlockUrl(string boxId)
        {
            return "filemanagement/v1/imageproduct/box/" +
                   boxId + "/boxmask/lock/release";
        }

        public static string GetCoreMaskLockUrl(string boxId)
        {
            return "filemanagement/v1/imageproduct/box/" + boxId + "/coremask/lock";
        }

        /// <summary>
        /// This path sits under boreholeEditComplete rather than the lock prefix: ("p1", "b2")
        /// gives "boreholemetadata/v1/boreholeEditComplete/project/p1/borehole/b2/segments".
        /// </summary>
        public static string GetSegmentLockUrl(string projectId, string boreholeId)
        {
            return "boreholemetadata/v1/boreholeEditComplete/project/" +
                   projectId + "/borehole/" + boreholeId + "/segments";
        }

        public static string GetSpectralClassificationLockUrl(string projectId, string boreholeId)
        {
            return "boreholemetadata/v1/lock/spectralClassification/project/" +
                   projectId + "/borehole/" + boreholeId;
        }

        public static string GetProjectSpectralClassificationLocksUrl(string projectId)
        {
            return "boreholemetadata/v1/lock/spectralClassification/project/" +
                   projectId;
        }

        /// <summary>
        /// Returns the same string as GetProjectSpectralClassificationLocksUrl, so both resolve to
        /// one endpoint.
        /// </summary>
        public static string StartProjectSpectralClassificationProductGeneration(string projectId)
        {
            return "boreholemetadata/v1/lock/spectralClassification/project/" +
                   projectId;
        }

        public static string GetProjectMineralLocksUrl(string projectId)
        {
            return "boreholemetadata/v1/lock/mineral/project/" +
                   projectId;
        }

        /// <summary>
        /// Unlike the spectral classification version, this appends "/generate" to the mineral lock
        /// path.
        /// </summary>
        public static string StartProjectMineralProductGeneration(string projectId)
        {
            return "boreholemetadata/v1/lock/mineral/project/" +
                   projectId + "/generate";
        }
    }
}
