/*
 * Builds cache paths. Mosaic paths come from a borehole, a sub-section and a date. HD, thumbnail
 * and normal image paths come from a box and a product. Plain file paths come from a URL and a
 * date.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;

namespace Mitatix.App.Common.Services.Caching
{
    public interface IImagePathProvider
    {
        string MosaicPath(string boreholeId, ImageProductSubSection imageProductSubSection, DateTime modifiedDate);

        string HdPath(string boxId, BoxProduct product);

        string ThumbPath(string boxId, BoxProduct product);

        string NormalPath(string boxId, BoxProduct product);

        string FilePath(string url, DateTime modifiedDate);
    }
}
