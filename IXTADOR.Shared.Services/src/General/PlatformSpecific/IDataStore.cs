using System.IO;

namespace IXTADOR.Shared.Services.General.PlatformSpecific
{
    /// <summary>
    /// Store data on the phone
    /// </summary>
    public interface IDataStore
    {
        /// <summary>
        /// Get resource from stored data
        /// </summary>
        /// <param name="resource">Resource to get</param>
        /// <returns>Resource data or empty string if resource not found</returns>
        string Get(string resource);

        /// <summary>
        /// Returns a stream for writing
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="clearFileContents"></param>
        /// <returns></returns>
        Stream GetWriteStream(string resource, bool clearFileContents);

        /// <summary>
        /// Store resource to persisted data
        /// </summary>
        /// <param name="resource">Resource name</param>
        /// <param name="data">Resource data</param>
        void Save(string resource, string data);

        /// <summary>
        /// Removes a stored resource by name.
        /// </summary>
        void Delete(string resource);

        /// <summary>
        /// Returns false when the move did not happen, so callers must check the result.
        /// </summary>
        bool Move(string oldResource, string newResource);

        /// <summary>
        /// Returns false when the copy did not happen; the source resource is left in place.
        /// </summary>
        bool Copy(string sourceResource, string destinationResource);
    }
}
