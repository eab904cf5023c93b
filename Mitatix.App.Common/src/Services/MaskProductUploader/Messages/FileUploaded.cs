/*
 * Store message that carries the uploaded URL and how long the upload took, with Type as the key
 * passed to the base Message.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Services.MaskProductUploader.Messages
{
    public class FileUploaded : Message
    {
        public const string Type = "FileUploaded";
        public TimeSpan UploadDuration { get; }
        public string Url { get; }

        public FileUploaded(string url, TimeSpan uploadDuration) : base(Type)
        {
            Url = url;
            UploadDuration = uploadDuration;
        }
    }
}
