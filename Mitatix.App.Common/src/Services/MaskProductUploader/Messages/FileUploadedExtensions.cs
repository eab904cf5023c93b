/*
 * Decides whether an upload concerns a box by checking whether the box id appears anywhere in its
 * URL; a null message or an empty id gives false.
 */
namespace Mitatix.App.Common.Services.MaskProductUploader.Messages
{
    public static class FileUploadedExtensions
    {
        public static bool IsBoxId(this FileUploaded fileUploaded, string boxId)
        {
            if (string.IsNullOrEmpty(boxId) || fileUploaded == null)
            {
                return false;
            }

            return fileUploaded.Url.Contains(boxId);
        }
    }
}
