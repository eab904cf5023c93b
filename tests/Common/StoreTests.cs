using System;
using System.IO;
using System.Linq;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.Settings.Messages;
using Mitatix.App.Common.Components.Update.Messages;
using Xunit;

namespace Mitatix.Tests.Common
{
    public class StoreTests
    {
        [Fact]
        public void A_dispatched_message_reaches_the_reducer_through_the_apps_middlewares()
        {
            using (var shell = new Shell())
            {
                var store = shell.Store;
                var time = DateTimeOffset.Now.AddHours(1);
                store.Dispatch(new SetNextUpdateTimeMessage(time));
                Assert.True(Shell.PumpUntil(() => store.State.UpdateState.NextUpdateTime == time));
            }
        }

        [Fact]
        public void A_persistence_trigger_saves_the_state_which_a_new_store_loads_back()
        {
            using (var shell = new Shell())
            {
                var store = shell.Store;
                store.Dispatch(new PhotoUploadsEnabledChangedMessage(true));
                Assert.True(Shell.PumpUntil(() => shell.Saved("AppState")?.Contains("\"PhotoUploadsEnabled\":true") == true, 15));

                using (var restarted = new Shell(shell.Root))
                {
                    Assert.True(restarted.Store.State.SettingsState.PhotoUploadsEnabled);
                }
            }
        }

        [Fact]
        public void A_state_that_fails_to_load_gives_a_fresh_state_carrying_the_exception()
        {
            using (var shell = new Shell())
            {
                Directory.CreateDirectory(Path.GetDirectoryName(shell.CacheFile("AppState")));
                File.WriteAllText(shell.CacheFile("AppState"), "{ not json");

                var state = shell.Store.State;

                Assert.NotNull(state.LoadException);
                Assert.Contains(shell.Analytics.Exceptions, e => e.Item2 == "AppState Load Failed" && e.Item1 == state.LoadException);
            }
        }
    }
}
