/*
 * Refreshes the file at a URL, given its known modified date. Every callback is optional: onUpdate
 * receives a date and onFail receives the exception. Force defaults to false.
 */
using System;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Services.Caching
{
    public interface IUpdateStaleFiles
    {
        Task UpdateFile(
            string url,
            DateTime dateModified,
            Action onStart = null,
            Action<DateTime> onUpdate = null,
            Action onRemove = null,
            Action onDone = null,
            Action<Exception> onFail = null,
            bool force = false);
    }
}
