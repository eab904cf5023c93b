/*
 * Loads an auto-saved file by URL asynchronously. The modified date is optional and defaults to
 * null.
 */
using System;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;

namespace Mitatix.App.Common.Services.AutoSave
{
    public interface IAutoSaveFileLoader
    {
        Task<IFile> LoadFile(string url, DateTime? dateModified = null);
    }
}
