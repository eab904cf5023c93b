namespace Mitatix.App.Common.Redux
{
    public static class INetworkStateExtensions
    {
        /// <summary>
        /// If this is null, the object has not been fetched from the remote server
        /// If it is set, it contains the last time the object was fetched from the
        /// remote server
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public static bool Downloaded(this INetworkState state)
        {
            // A null state counts as not downloaded rather than throwing.
            return state?.LastUpdated != null;
        }
    }
}
