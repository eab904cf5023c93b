/*
 * Maps box and mosaic image products to local cache file paths and, where asked, starts a
 * freshness check through IUpdateStaleFiles. Each path method builds a remote url through the
 * image product downloader. It may then hand that url and a modified date to the updater, with
 * callbacks that dispatch start, updated, deleted, completed and failed messages through the
 * IDispatcher. It returns FilePath for the same url and date. Because the date is encoded in the
 * returned path, a newer modified date yields a different file name.
 */
using System;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Services.Caching
{
    public class DefaultPathProvider : IImagePathProvider
    {
        /// <summary>
        /// Root folder that FilePath puts in front of every returned path.
        /// </summary>
        private readonly string _basePath;
        private readonly IImageProductDownloader _imageProductDownloader;
        private readonly IUpdateStaleFiles _fileUpdater;
        private readonly IDispatcher _dispatcher;

        public DefaultPathProvider(string basePath, IImageProductDownloader imageProductDownloader, IUpdateStaleFiles fileUpdater, IDispatcher dispatcher)
        {
            _basePath = basePath;
            _imageProductDownloader = imageProductDownloader;
            _fileUpdater = fileUpdater;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Returns null when the product has no HD modified date. The url uses HdId, but the
        /// messages are keyed by ProductId and sensor, so HD, normal and thumb messages share one
        /// key and differ only by ImageQuality.
        /// </summary>
        public string HdPath( string boxId, BoxProduct product )
        {
            if (!product.HdModified.HasValue)
                return null;

            var url = _imageProductDownloader.HdUrl( boxId, product.Sensor, product.HdId);

            if (product.CheckUpdateHD)
            {
                // The HD check and force flags are separate from the CheckUpdate and ForceUpdate
                // flags used by NormalPath and ThumbPath.
                var forceDownload = product.ForceUpdateHD;

                // Each message carries boxId and the key ProductId_Sensor, with the sensor cast to
                // its integer value. For ProductId 42 and a sensor value of 3 the key is "42_3".
                // The updated callback passes on the date the updater reports.
                _fileUpdater.UpdateFile(url, product.HdModified.Value, 
                    ()=>_dispatcher.Dispatch( new ImageUpdateCheckStarted( boxId, $"{product.ProductId}_{(int)product.Sensor}", ImageQuality.High)),
                    date => _dispatcher.Dispatch(new ImageUpdatedMessage(boxId, $"{product.ProductId}_{(int)product.Sensor}", date, ImageQuality.High)),
                    () => _dispatcher.Dispatch(new ImageDeletedMessage(boxId, $"{product.ProductId}_{(int)product.Sensor}", ImageQuality.High)),
                    () => _dispatcher.Dispatch(new ImageUpdateCheckCompleted(boxId, $"{product.ProductId}_{(int) product.Sensor}", ImageQuality.High)),
                    exception => _dispatcher.Dispatch(new ImageUpdateCheckFailed(boxId, $"{product.ProductId}_{(int)product.Sensor}", ImageQuality.High, exception)),
                    forceDownload
                );
            }

            // Returned whether or not a check was started; it names where the file for this
            // modified date is expected, not proof that it exists.
            return FilePath(url, product.HdModified.Value);
        }

        public string NormalPath( string boxId, BoxProduct product )
        {
            if (!product.Modified.HasValue)
                return null;
            
            var sensor = product.Sensor;
            var productId = product.ProductId;
            var modifiedDate = product.Modified.Value;

            var url =_imageProductDownloader.NormalUrl( boxId, sensor, productId);

            // NormalPath and ThumbPath read the same CheckUpdate flag, so a product with it set
            // can trigger a check from each method.
            if (product.CheckUpdate)
            {
                var forceDownload = product.ForceUpdate;

                _fileUpdater.UpdateFile(url, modifiedDate, 
                    ()=>_dispatcher.Dispatch( new ImageUpdateCheckStarted( boxId, $"{product.ProductId}_{(int)product.Sensor}", ImageQuality.Normal)),
                    date => _dispatcher.Dispatch(new ImageUpdatedMessage(boxId, $"{productId}_{(int)sensor}", date, ImageQuality.Normal)),
                    () => _dispatcher.Dispatch(new ImageDeletedMessage(boxId, $"{productId}_{(int)sensor}", ImageQuality.Normal)),
                    () => _dispatcher.Dispatch(new ImageUpdateCheckCompleted(boxId, $"{product.ProductId}_{(int) product.Sensor}", ImageQuality.Normal)),
                    (exception) => _dispatcher.Dispatch(new ImageUpdateCheckFailed(boxId, $"{product.ProductId}_{(int)product.Sensor}", ImageQuality.Normal, exception)),
                    forceDownload
                );
            }

            return FilePath(url, modifiedDate);
        }

        public string ThumbPath(string boxId, BoxProduct product)
        {
            if (!product.Modified.HasValue)
                return null;

            var sensor = product.Sensor;
            var productId = product.ProductId;
            var modifiedDate = product.Modified.Value;

            var url = _imageProductDownloader.ThumbUrl(boxId, sensor, productId);

            if (product.CheckUpdate)
            {
                var forceDownload = product.ForceUpdate;

                _fileUpdater.UpdateFile(url, modifiedDate,
                    () => _dispatcher.Dispatch(new ImageUpdateCheckStarted(boxId, $"{product.ProductId}_{(int)product.Sensor}", ImageQuality.Thumb)),
                    date => _dispatcher.Dispatch(new ImageUpdatedMessage(boxId, $"{productId}_{(int)sensor}", date, ImageQuality.Thumb)),
                    () => _dispatcher.Dispatch(new ImageDeletedMessage(boxId, $"{productId}_{(int)sensor}", ImageQuality.Thumb)),
                    () => _dispatcher.Dispatch(new ImageUpdateCheckCompleted(boxId, $"{product.ProductId}_{(int)product.Sensor}", ImageQuality.Thumb)),
                    (exception) => _dispatcher.Dispatch(new ImageUpdateCheckFailed(boxId, $"{product.ProductId}_{(int)product.Sensor}", ImageQuality.Thumb, exception)),
                    forceDownload
                );
            }

            return FilePath(url, modifiedDate);
        }

        /// <summary>
        /// Appends "_" and the converter's value for the date to basePath/url. For basePath
        /// "cache", url "a/b" and a converted value of 1500000000, the result is
        /// "cache/a/b_1500000000".
        /// </summary>
        public string FilePath( string url, DateTime dateModified )
        {
            return $"{_basePath}/{url}_{UnixDateTimeConverter.ValueFromDate( dateModified )}";
        }

        /// <summary>
        /// There is no null guard and no flag here: the check is always requested with
        /// forceDownload false, using the date the caller passes in.
        /// </summary>
        public string MosaicPath( string boreholeId, ImageProductSubSection product, DateTime modifiedDate )
        {
            var url = _imageProductDownloader.MosaicPath(boreholeId, product);

            _fileUpdater.UpdateFile(url, modifiedDate,
                () => _dispatcher.Dispatch( new MosaicImageUpdateCheckStarted(boreholeId, product.UniqueId)),
                (date) => _dispatcher.Dispatch( new MosaicImageUpdatedMessage(boreholeId, product.UniqueId, date, DateTime.Now)),
                () => _dispatcher.Dispatch( new MosaicImageDeletedMessage(boreholeId, product.UniqueId)),
                () => _dispatcher.Dispatch( new MosaicImageUpdateCheckCompleted(boreholeId, product.UniqueId)),
                (exception) => _dispatcher.Dispatch( new MosaicImageUpdateCheckFailed(boreholeId, product.UniqueId, exception)),
                false
            );

            return FilePath(url, modifiedDate);
        }
    }
}
