/*
 * Holds the fields filled in by FileUploadRequestBinder; Tags may be null when the tags value
 * converted to null.
 */
using System.Collections.Generic;
using Nancy;

namespace Mitatix.App.SPA.Host.Models
{
    public class FileUploadRequest
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public IList<string> Tags { get; set; }
        public IList<HttpFile> Files { get; set; }
    }
}
