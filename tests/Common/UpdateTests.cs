using System.Reflection;
using System.Threading;
using Mitatix.App.Common.Components.Developer;
using Mitatix.App.Common.Components.Update;
using MvvmCross.Platform;
using Xunit;

namespace Mitatix.Tests.Common
{
    public class UpdateTests
    {
        /// <summary>The developer screen's debug commands put the update dialog into each of its states.</summary>
        [Fact]
        public void The_developer_screens_update_commands_show_each_state_in_the_update_dialog()
        {
            using (new Shell())
            {
                var developer = Mvx.IocConstruct<DeveloperViewModel>();
                var dialog = Mvx.IocConstruct<UpdateAppStatusDialogViewModel>();
                dialog.OnResume();

                developer.SetAppUpdatedDebugTestCommand.Execute(null);
                Assert.True(Shell.PumpUntil(() => dialog.IsUpdateInstalled));
                developer.SetUpdateAvailableDebugTestCommand.Execute(null);
                Assert.True(Shell.PumpUntil(() => dialog.IsUpdateAvailable));
                developer.SetUpdateDownloadingDebugTestCommand.Execute(null);
                Assert.True(Shell.PumpUntil(() => dialog.IsDownloadingUpdate));
                developer.SetUpdateDownloadErrorDebugTestCommand.Execute(null);
                Assert.True(Shell.PumpUntil(() => dialog.IsDownloadError && !dialog.IsDownloadingUpdate));
                developer.SetUpdateDownloadSuccessDebugTestCommand.Execute(null);
                Assert.True(Shell.PumpUntil(() => dialog.IsUpdateDownloaded));
            }
        }

        /// <summary>
        /// A lock never disposed is finalized on the finalizer thread, which does not own its
        /// mutex: that must not throw (an exception there ends the process).
        /// </summary>
        [Fact]
        public void An_update_lock_is_finalized_off_its_owning_thread_without_throwing()
        {
            UpdateLock updateLock = null;
            var created = new ManualResetEventSlim();
            var finalized = new ManualResetEventSlim();
            var owner = new Thread(() =>
            {
                updateLock = new UpdateLock();
                created.Set();
                finalized.Wait();
            });
            owner.Start();
            created.Wait();

            try
            {
                // The mutex's name is process-wide: where the start test's store has already
                // resolved the start's UpdateLock (its timed update check), that lock holds it
                // and this one owns nothing, so there is nothing to check.
                if (!updateLock.IsLockAcquired) return;
                typeof(UpdateLock).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(updateLock, null);
            }
            finally
            {
                finalized.Set();
                owner.Join();
            }

            Assert.False(updateLock.IsLockAcquired);
        }
    }
}
