/*
 * A plain data holder with one settable string Identifier property.
 */
namespace Mitatix.App.SPA.Host.Responses
{
    public class FileUploadResponse
    {
        public string Identifier { get; set; }
    }
}
