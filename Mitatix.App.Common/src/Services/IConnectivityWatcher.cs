/*
 * Reports whether the app is online and whether a connection retry is possible.
 */
namespace Mitatix.App.Common.Services
{
    public interface IConnectivityWatcher
    {
        bool IsOnline { get; }
        bool CanRetryConnection { get; }
    }
}
