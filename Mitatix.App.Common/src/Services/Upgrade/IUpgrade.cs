/*
 * One upgrade step between two version strings. Upgrade reports success as a bool.
 */
using System.Threading.Tasks;

namespace Mitatix.App.Common.Services.Upgrade
{
    public interface IUpgrade
    {
        string FromVersion { get; }
        string ToVersion { get; }

        Task<bool> Upgrade();
    }
}
