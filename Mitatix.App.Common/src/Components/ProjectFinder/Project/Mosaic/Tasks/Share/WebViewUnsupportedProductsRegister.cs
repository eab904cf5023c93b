using System;
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.Services.Image;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Tasks.Share
{
    /// <summary>
    /// Defines the <see cref="WebViewUnsupportedProductsRegister" />
    /// </summary>
    public class WebViewUnsupportedProductsRegister : IWebViewUnsupportedProducts
    {
        /// <summary>
        /// Clear the list of unsupported products.
        /// </summary>
        public void Clear()
        {
            // Replaces both collections rather than clearing them, so a dictionary handed out
            // earlier through UnsupportedProducts keeps its old entries.
            this.UnsupportedProducts = new Dictionary<string, string>();
            this._checkedProducts = new HashSet<string>();
        }
        /// <summary>
        /// Checks if a product is supported by comparing the header bytes.
        /// </summary>
        /// <param name="productId">The Product Id.</param>
        /// <param name="data">First few bytes of the image preview.</param>
        public void CheckProduct(string productId, byte[] data)
        {
            // Each product is inspected once; later calls with new data for the same id are
            // ignored until Clear.
            if (this._checkedProducts.Contains(productId))
                return;

            // Only TIFF headers mark a product unsupported; any other header is recorded as
            // checked and stays supported.
            if (IsTiff(data))
                this.UnsupportedProducts[productId] = "Tiff images are not supported.";

            this._checkedProducts.Add(productId);
        }

        /// <summary>
        /// Whether the product is unsupported.
        /// </summary>
        /// <param name="productId">The Product Id.</param>
        /// <returns>If the product is supported.</returns>
        public bool IsSupported(string productId) => !this.UnsupportedProducts.ContainsKey(productId);

        /// <summary>
        /// Sets the product as unsupported after successfully loading product.
        /// </summary>
        /// <param name="productId">The Product Id.</param>
        /// <param name="message">A message explaining why the product was unsupported.</param>
        public void SetUnsupported(string productId, string message)
        {
            // Overwrites any earlier reason and marks the product checked, so a later CheckProduct
            // cannot change it.
            this.UnsupportedProducts[productId] = message;
            this._checkedProducts.Add(productId);
        }

        /// <summary>
        /// Matches the little-endian "II*\0" and big-endian "MM\0*" TIFF signatures; null or arrays
        /// of four bytes or fewer are never TIFF.
        /// </summary>
        private static bool IsTiff(byte[] data)
        {
            return data != null
                && data.Length > 4
                && (
                    (data[0] == 0x49 && data[1] == 0x49 && data[2] == 0x2A && data[3] == 0) // II
                    || (data[0] == 0x4D && data[1] == 0x4D && data[2] == 0 && data[3] == 0x2A) // MM
                    );
        }

        /// <summary>
        /// Reason why the product is unsupported.
        /// </summary>
        public IDictionary<string, string> UnsupportedProducts { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// HashSet to prevent iterating over a product more than once.
        /// </summary>
        private HashSet<string> _checkedProducts = new HashSet<string>();
    }
}
