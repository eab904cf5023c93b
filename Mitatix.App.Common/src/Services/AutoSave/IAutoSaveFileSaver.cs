/*
 * Two asynchronous auto-save writes keyed by URL, one of them aimed at the original file. Both
 * take an optional modified date.
 */
using System;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;

namespace Mitatix.App.Common.Services.AutoSave
{
    public interface IAutoSaveFileSaver
    {
        Task SaveFile(IFile file, string url, DateTime? dateModified = null);
        Task OverwriteOriginalFile(IFile file, string url, DateTime? dateModified = null);
    }
}
