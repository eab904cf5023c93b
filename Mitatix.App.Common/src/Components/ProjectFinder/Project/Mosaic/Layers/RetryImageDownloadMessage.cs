/*
 * Message asking to retry one failed box image download; the reducer flags the matching failure as
 * retrying.
 */
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers
{
    public class RetryImageDownloadMessage : Message
    {
        public const string Type = nameof(RetryImageDownloadMessage);

        /// <summary>
        /// Hd picks the HD failure map in the reducer and defaults to the normal map.
        /// </summary>
        public RetryImageDownloadMessage(string boxId, ImageProductSubSection product, bool hd = false) : base(Type)
        {
            BoxId = boxId;
            Product = product;
            Hd = hd;
        }

        public string BoxId { get; }
        public ImageProductSubSection Product { get; }
        public bool Hd { get; }
    }
}
