/*
 * Tests the update middleware through a Shell whose fake update service, shell.Update, is set to
 * report an update or not. It counts how often the service is checked (Checks) and how often an
 * update is applied (Applied). Each test dispatches update actions and waits on the resulting
 * UpdateState.
 */
using System;
using Mitatix.App.Common.Components.Update;
using Mitatix.App.Common.Components.Update.Messages;
using Xunit;

namespace Mitatix.Tests.Common
{
    public class UpdateMiddlewareTests
    {
        [Fact]
        public void An_update_check_that_finds_an_update_applies_it()
        {
            using (var shell = new Shell())
            {
                shell.Update.Available = true;
                var store = shell.Store;

                store.Dispatch(new StartFetchAppUpdateStatusAction());

                // ApplyUpdate.Object holds the applied version, which the test expects to be 2.0.
                Assert.True(Shell.PumpUntil(() => store.State.UpdateState.ApplyUpdate.Object == "2.0"));
                Assert.Equal(UpdateState.SHOW_LAUNCH_UPDATE_COUNT, store.State.UpdateState.ShowLaunchUpdateCount);
            }
        }

        [Fact]
        public void A_pause_holds_off_the_automatic_apply_but_not_the_manual_one()
        {
            using (var shell = new Shell())
            {
                shell.Update.Available = true;
                var store = shell.Store;
                // A next update time an hour ahead is the pause that must hold off the automatic
                // apply.
                store.Dispatch(new SetNextUpdateTimeMessage(DateTimeOffset.Now.AddHours(1)));
                store.Dispatch(new StartFetchAppUpdateStatusAction());
                Assert.True(Shell.PumpUntil(() => store.State.UpdateState.UpdateAvailable.Object?.UpdateAvailable == true));
                // This pumps for 0.5 with no condition, giving an automatic apply time to happen,
                // before checking that none did.
                Shell.PumpUntil(() => false, 0.5);
                Assert.Equal(0, shell.Update.Applied);

                store.Dispatch(new StartApplyAppUpdateAction());

                Assert.True(Shell.PumpUntil(() => store.State.UpdateState.ApplyUpdate.Object == "2.0"));
            }
        }

        [Fact]
        public void A_second_check_within_five_minutes_does_not_ask_the_update_service_again()
        {
            using (var shell = new Shell())
            {
                var store = shell.Store;
                store.Dispatch(new StartFetchAppUpdateStatusAction());
                Assert.True(Shell.PumpUntil(() => shell.Update.Checks == 1));

                store.Dispatch(new StartFetchAppUpdateStatusAction());
                // This gives a second check time to reach the service before the count is
                // asserted.
                Shell.PumpUntil(() => false, 0.5);

                Assert.Equal(1, shell.Update.Checks);
            }
        }
    }
}
