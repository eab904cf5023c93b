/*
 * Message dispatched after an auto-saved file is written, carrying the target filename, how long
 * the save took and its size in bytes.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Services.AutoSave.Messages
{
    public class FileAutoSaved : Message
    {
        public new const string Type = "FileAutoSaved";
        public FileAutoSaved(string filename, TimeSpan saveDuration, long size) : base(Type)
        {
            Filename = filename;
            SaveDuration = saveDuration;
            Size = size;
        }

        public TimeSpan SaveDuration { get; }
        
        public string Filename { get; }
        
        public long Size { get; }
    }

    public static class FileAutoSavedExtensions
    {
        /// <summary>
        /// Matches when boxId appears anywhere in Filename as a substring; a null or empty boxId,
        /// or a null message, gives false.
        /// </summary>
        public static bool IsBoxId(this FileAutoSaved fileAutoSaved, string boxId)
        {
            if (String.IsNullOrEmpty(boxId) || fileAutoSaved == null) {
                return false;
            }

            return fileAutoSaved.Filename.Contains(boxId);
        }
    }
}
