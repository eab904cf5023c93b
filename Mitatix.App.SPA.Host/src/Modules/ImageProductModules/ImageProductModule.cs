/*
 * Serves image mask products over three HTTP routes keyed by box id, sensor and product id. GET
 * looks in auto-saved storage first, falls back to the online downloader, and returns the image
 * converted to PNG. POST binds a multipart upload, converts its "mask" part to TIFF, collects the
 * optional reason, QA/QC, complete and duration parts into metadata, and passes everything to the
 * uploader. It then relays the remote status, content type and body back to the caller. PUT
 * converts the mask the same way and stores it through the auto-save saver under the product URL,
 * the same key GET reads first.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.ImageMaskProduct;
using IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject;
using Mitatix.App.Common.Services.AutoSave;
using Mitatix.App.Common.Services.MaskProductUploader;
using Mitatix.App.SPA.Host.Models;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Responses;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.SPA.Host.Modules.ImageProductModules
{
    public class ImageProductModule : NancyModule
    {
        private readonly IImageTypeConverter _imageTypeConverter;
        private readonly IImageMaskProductDownloader _downloader;
        private readonly Common.Services.MaskProductUploader.IImageMaskProductUploader _uploader;
        private readonly IAutoSaveFileSaver _saver;
        private readonly IAutoSaveFileLoader _loader;

        public ImageProductModule(IImageTypeConverter imageTypeConverter, IImageMaskProductDownloader imageMaskProductDownloader, Common.Services.MaskProductUploader.IImageMaskProductUploader imageMaskProductUploader, IAutoSaveFileSaver imageMaskProductSaver, IAutoSaveFileLoader imageMaskProductLoader)
        {
            _downloader = imageMaskProductDownloader;
            _uploader = imageMaskProductUploader;
            _saver = imageMaskProductSaver;
            _loader = imageMaskProductLoader;

            _imageTypeConverter = imageTypeConverter;

            // The handlers are held as delegates so ModuleExtensions.Handle can wrap each of them;
            // the true argument on each route registers it with Nancy as an async route.
            Func<dynamic, CancellationToken, Task<Response>> getImageProduct = GetImageProduct;
            Func<dynamic, CancellationToken, Task<Response>> uploadImageProduct = UploadImageProduct;
            Func<dynamic, CancellationToken, Task<Response>> saveImageProduct = SaveImageProduct;

            Get["/imageproduct/box/{BoxId}/sensor/{Sensor}/product/{ProductId}", true] = async (x, ct) => await ModuleExtensions.Handle(getImageProduct, x, ct);
            Post["/imageproduct/box/{BoxId}/sensor/{Sensor}/product/{ProductId}", true] = async (x, ct) => await ModuleExtensions.Handle(uploadImageProduct, x, ct);
            Put["/imageproduct/box/{BoxId}/sensor/{Sensor}/product/{ProductId}", true] = async (x, ct) => await ModuleExtensions.Handle(saveImageProduct, x, ct);
        }

        /// <summary>
        /// Used only to pick a MIME type from the .png extension, which matches the PNG conversion
        /// in GetImageProduct. For example, box "A1" with product 3 gives
        /// "ImageProduct_A1_&lt;sensor&gt;_3.png", where the sensor is the enum's text.
        /// </summary>
        private string FileName(string boxId, Sensor sensor, int product) => $"ImageProduct_{boxId}_{sensor}_{product}.png";

        private async Task<Response> GetImageProduct(dynamic x, CancellationToken ct)
        {
            // A missing BoxId becomes "undefined". Sensor is cast through int, so the route must
            // carry the sensor's numeric value.
            var boxId = (string)x.BoxId ?? "undefined";
            var sensor = (Sensor)(int)x.Sensor;
            var productId = (int)x.ProductId;
            var productMetaData = new ImageMaskProductMetaData(boxId, sensor, productId);

            Stream? file = null;

            // Auto-saved files take precedence over the online copy, so masks stored by PUT are
            // what GET returns. The downloader runs only when the loader yields null or throws.
            var imageFile = await GetAutoSavedProduct(productMetaData) ?? await GetOnlineProduct(productMetaData);

            if (imageFile == null)
            {
                // Both lookups swallow their exceptions, so any lookup failure reaches the caller
                // as this FileNotFoundException naming the URL.
                throw new FileNotFoundException("Unable to find: " + productMetaData.Url);
            }

            // Reads with CancellationToken.None, so cancelling the request does not stop this
            // read.
            Stream stream = await imageFile.ReadAsStream(CancellationToken.None);
            file = _imageTypeConverter.Convert(stream, ImageFormatBase.Png);

            var filename = FileName(boxId, sensor, productId);
            // StreamResponse takes a factory, so the converted stream is handed over when Nancy
            // writes the body.
            return new StreamResponse(() => file, MimeTypes.GetMimeType(filename));
        }

        private async Task<IFile?> GetAutoSavedProduct(ImageMaskProductMetaData productMetaData)
        {
            try
            {
                return await _loader.LoadFile(productMetaData.Url);
            }
            catch
            {
                return null;
            }
        }

        private async Task<IFile?> GetOnlineProduct(ImageMaskProductMetaData productMetaData)
        {
            try
            {
                return await _downloader.GetProduct(productMetaData);
            }
            catch
            {
                return null;
            }
        }

        private async Task<Response> UploadImageProduct(dynamic x, CancellationToken ct)
        {
            var boxId = (string)x.BoxId ?? "undefined";
            var sensor = (Sensor)(int)x.Sensor;
            var productId = (int)x.ProductId;
            var productMetaData = new ImageMaskProductMetaData(boxId, sensor, productId);

            // Bind fills the request model from the incoming form and files, where each payload
            // field arrives as a named part.
            FileUploadRequest fileRequest = this.Bind();
            Stream? tiffImage = GetTiffImage(fileRequest);

            if (tiffImage != null)
            {
                var productUploadMetaData = GetProductMetaData(fileRequest, boxId, sensor, productId);
                // The product URL serves both as the upload target and as the SpaFile's name.
                HttpResponseMessage responseMessage = await _uploader.SetProduct(productMetaData.Url, new SpaFile(tiffImage, productMetaData.Url), productUploadMetaData, ct);

                string content = await responseMessage.Content?.ReadAsStringAsync()!;

                // The remote status code is cast by its number into Nancy's enum. A missing
                // content type defaults to text/plain.
                var responseAsNancy = new Response
                {
                    StatusCode = (HttpStatusCode)responseMessage.StatusCode,
                    ContentType = responseMessage.Content?.Headers?.ContentType?.MediaType ?? "text/plain"
                };

                // The body is copied only when the remote sent text and the status is not 204, and
                // it is written back as UTF-8 bytes.
                if (!string.IsNullOrEmpty(content) && responseAsNancy.StatusCode != HttpStatusCode.NoContent)
                {
                    responseAsNancy.Contents = stream =>
                    {
                        var contentAsBytes = Encoding.UTF8.GetBytes(content);
                        stream.Write(contentAsBytes, 0, contentAsBytes.Length);
                    };
                }

                return responseAsNancy;
            }

            // A request without a usable mask part is rejected here.
            throw new ArgumentException();
        }


        private ProductMetaData GetProductMetaData(FileUploadRequest request, string boxId, Sensor sensorId, int productId)
        {
            // Each optional part is read as text. A part that is missing or does not parse leaves
            // its field null, so the uploader receives only what the client sent.
            string? reasonPayload = GetReasonPayload(request);
            bool? qaqcPayload = GetQaQcPayload(request);
            bool? complete = GetCompletePayload(request);
            int? duration = GetDurationPayload(request);

            // FileExistsWithPassedQAQC returns false as shown, so the reason stays null whenever
            // the client sends none.
            if (reasonPayload == null && FileExistsWithPassedQAQC())
            {
                reasonPayload = "[Auto Generated] Reprocessing of .";
            }

            var productMetaData = new ProductMetaData(boxId, sensorId, productId)
            {
                complete = complete,
                duration = duration is null ? null : duration,
                qaqcStatus = qaqcPayload,
                reason = reasonPayload
            };

            return productMetaData;
        }

        private bool FileExistsWithPassedQAQC()
        {
            return false;
        }

        private async Task<Response> SaveImageProduct(dynamic x, CancellationToken ct)
        {
            var boxId = (string)x.BoxId ?? "undefined";
            var sensor = (Sensor)(int)x.Sensor;
            var productId = (int)x.ProductId;
            var productMetaData = new ImageMaskProductMetaData(boxId, sensor, productId);

            FileUploadRequest fileRequest = this.Bind();
            Stream? tiffImage = GetTiffImage(fileRequest);

            if (tiffImage != null)
            {
                var image = new SpaFile(tiffImage, productMetaData.Url);
                // Saved under the same URL that GetAutoSavedProduct loads from, so a later GET
                // returns this mask.
                await _saver.SaveFile(image, productMetaData.Url);
            }
            else
            {
                throw new ArgumentException();
            }

            // Nancy converts the returned string into a response with that text as its body.
            return "Done";
        }

        private Stream? GetTiffImage(FileUploadRequest request)
        {
            var maskFile = request.Files?.FirstOrDefault(x => x.Key == "mask");
            // The mask part is converted to TIFF both for uploading and for auto-saving.
            return maskFile == null ? null : _imageTypeConverter.Convert(maskFile.Value, ImageFormatBase.Tiff);
        }

        private string? GetReasonPayload(FileUploadRequest request)
        {
            var maskFile = request.Files?.FirstOrDefault(x => x.Key == "reason");
            // The reason part is taken verbatim as the whole text of its stream, with no parsing.
            return maskFile == null ? null : new StreamReader(maskFile.Value).ReadToEnd();
        }

        private bool? GetQaQcPayload(FileUploadRequest request)
        {
            var qaqcFile = request.Files?.FirstOrDefault(x => x.Key == "qaqcState");
            if (qaqcFile == null)
            {
                return null;
            }
            var payload = new StreamReader(qaqcFile.Value).ReadToEnd();

            // bool.TryParse accepts "true" or "false" in any letter case. Text such as "yes" or
            // "1" yields null rather than false.
            return bool.TryParse(payload, out bool result) ? result : null;
        }

        private bool? GetCompletePayload(FileUploadRequest request)
        {
            var file = request.Files?.FirstOrDefault(x => x.Key == "complete");
            if (file == null)
            {
                return null;
            }
            var payload = new StreamReader(file.Value).ReadToEnd();

            return bool.TryParse(payload, out bool result) ? result : null;
        }

        private int? GetDurationPayload(FileUploadRequest request)
        {
            var file = request.Files?.FirstOrDefault(x => x.Key == "duration");
            if (file == null)
            {
                return null;
            }
            var payload = new StreamReader(file.Value).ReadToEnd();

            // "90" gives 90, while "1.5" or an empty part gives null because TryParse fails.
            return Int32.TryParse(payload, out int result) ? result : null;
        }
    }
}
