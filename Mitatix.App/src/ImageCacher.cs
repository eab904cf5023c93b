using System.Collections.Concurrent;
using System.IO;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Services.Caching;
using Mitatix.App.Common.Services.Image;

namespace Mitatix.App
{
    /// <summary>
    /// Holds box images in memory for display, normal and HD apart. An item is cached when the
    /// image file that the path provider names for it (which starts its download when due) is on
    /// disk; its bytes are then kept under box and product.
    /// </summary>
    public class ImageCacher : ICacher, IHaveHdImage
    {
        private readonly IImagePathProvider _pathProvider;
        private readonly ConcurrentDictionary<string, byte[]> _normal = new ConcurrentDictionary<string, byte[]>();
        private readonly ConcurrentDictionary<string, byte[]> _hd = new ConcurrentDictionary<string, byte[]>();

        public ImageCacher(IImagePathProvider pathProvider)
        {
            _pathProvider = pathProvider;
        }

        public void ClearCache()
        {
            _normal.Clear();
        }

        public void ClearHdCache()
        {
            _hd.Clear();
        }

        public bool CacheItem(string boxId, string productId, BoxProduct boxProduct)
        {
            return Cache(_normal, boxId, productId, _pathProvider.NormalPath(boxId, boxProduct));
        }

        public bool CacheHdItem(string boxId, string productId, BoxProduct boxProduct)
        {
            return Cache(_hd, boxId, productId, _pathProvider.HdPath(boxId, boxProduct));
        }

        public bool HasHdImage(string productId, string boxId)
        {
            return _hd.ContainsKey(boxId + "/" + productId);
        }

        private static bool Cache(ConcurrentDictionary<string, byte[]> cache, string boxId, string productId, string path)
        {
            if (path == null || !File.Exists(path))
            {
                return false;
            }
            cache[boxId + "/" + productId] = File.ReadAllBytes(path);
            return true;
        }
    }
}
