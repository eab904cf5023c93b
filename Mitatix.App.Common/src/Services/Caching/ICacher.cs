/*
 * Caches box products by box id and product id, in a normal and an HD variant. Each variant has
 * its own clear method, and the cache calls return a bool.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;

namespace Mitatix.App.Common.Services.Caching
{
    public interface ICacher
    {
        void ClearCache();
        void ClearHdCache();
        bool CacheItem(string boxId, string productId, BoxProduct boxProduct);
        bool CacheHdItem(string boxId, string productId, BoxProduct boxProduct);
    }
}
