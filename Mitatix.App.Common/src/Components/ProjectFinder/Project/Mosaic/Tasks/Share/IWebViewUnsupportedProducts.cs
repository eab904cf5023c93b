/*
 * Tracks products that cannot be shown in a web view, as a map from product id to message.
 * CheckProduct inspects a product's bytes, and Clear empties the record.
 */
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Tasks.Share
{
    public interface IWebViewUnsupportedProducts
    {
        void Clear();

        void CheckProduct(string productId, byte[] data);
        bool IsSupported(string productId);
        void SetUnsupported(string productId, string message);

        IDictionary<string, string> UnsupportedProducts { get; }
    }
}
