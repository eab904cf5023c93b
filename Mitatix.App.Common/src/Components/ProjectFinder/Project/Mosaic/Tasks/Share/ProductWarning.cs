/*
 * Immutable record of a product id, title and reason, set once through the constructor.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Tasks.Share
{
    public struct ProductWarning
    {
        /// <summary>
        /// A default instance skips this constructor and leaves all three strings null.
        /// </summary>
        public ProductWarning(string productId, string title, string reason)
        {
            this.ProductId = productId;
            this.Title = title;
            this.Reason = reason;
        }

        public string ProductId { get; }

        public string Title { get; }

        public string Reason { get; }
    }
}
