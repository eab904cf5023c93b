/*
 * Asynchronously deletes the auto-save folder identified by a URL.
 */
using System.Threading.Tasks;

namespace Mitatix.App.Common.Services.AutoSave
{
    public interface IAutoSaveFolderDeleter
    {
        Task DeleteFolder(string url);
    }
}
