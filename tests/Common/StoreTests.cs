/*
 * Tests the app's store through a Shell, which provides the store with its middlewares, a cache
 * directory and a recording analytics service. Two tests call AppState.Reduce directly instead.
 * Most tests dispatch messages, then wait with Shell.PumpUntil, which returns whether its
 * condition came true before its timeout. Persistence tests read the saved JSON with shell.Saved
 * and shell.CacheFile. They then build a second Shell on the same Root to see what a new store
 * loads. The private actions hold TaskCompletionSource gates, so the test decides when each one
 * may go on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.Login.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Tasks.Share;
using Mitatix.App.Common.Components.Update.Actions;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.Settings.Messages;
using Mitatix.App.Common.Components.Update.Messages;
using MvvmCross.Platform;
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
                var published = new List<DateTimeOffset?>();
                // The handler records NextUpdateTime for every state the store publishes, starting
                // with the state it has when subscribed.
                store.Subscribe(state => published.Add(state.UpdateState.NextUpdateTime));
                var time = DateTimeOffset.Now.AddHours(1);

                store.Dispatch(new SetNextUpdateTimeMessage(time));

                // Two entries are expected: the initial null and the state after the message.
                Assert.True(Shell.PumpUntil(() => published.Count == 2));
                Assert.Equal(new DateTimeOffset?[] { null, time }, published);
            }
        }

        [Fact]
        public void A_persistence_trigger_saves_the_state_which_a_new_store_loads_back()
        {
            using (var shell = new Shell())
            {
                var store = shell.Store;
                store.Dispatch(new PhotoUploadsEnabledChangedMessage(true));
                // Saving runs asynchronously, so this waits up to 15 for the saved JSON to show
                // the flag as true.
                Assert.True(Shell.PumpUntil(() => shell.Saved("AppState")?.Contains("\"PhotoUploadsEnabled\":true") == true, 15));

                // The second shell uses the same root, so its store loads from the file the first
                // one wrote.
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
                // The malformed file is written before shell.Store is first read, so the store's
                // load meets it.
                Directory.CreateDirectory(Path.GetDirectoryName(shell.CacheFile("AppState")));
                File.WriteAllText(shell.CacheFile("AppState"), "{ not json");

                var state = shell.Store.State;

                Assert.NotNull(state.LoadException);
                // Each recorded analytics exception pairs the exception (Item1) with its label
                // (Item2).
                Assert.Contains(shell.Analytics.Exceptions, e => e.Item2 == "AppState Load Failed" && e.Item1 == state.LoadException);
            }
        }
    
        [Fact]
        public void A_message_named_as_a_success_also_saves_the_state()
        {
            using (var shell = new Shell())
            {
                // This message changes no setting, so a saved file shows that its kind of name
                // alone triggers the save.
                shell.Store.Dispatch(new FetchAppUpdateStatusSuccess("notes", false));
                Assert.True(Shell.PumpUntil(() => shell.Saved("AppState") != null, 15));
            }
        }

        [Fact]
        public void Signing_out_deletes_the_saved_state_and_starts_afresh()
        {
            using (var shell = new Shell())
            {
                var store = shell.Store;
                store.Dispatch(new PhotoUploadsEnabledChangedMessage(true));
                Assert.True(Shell.PumpUntil(() => shell.Saved("AppState")?.Contains("\"PhotoUploadsEnabled\":true") == true, 15));

                store.Dispatch(new UserSignedOut());

                Assert.True(Shell.PumpUntil(() => !File.Exists(shell.CacheFile("AppState"))));
                // After sign-out the state is a fresh one, where photo uploads are off again.
                Assert.False(store.State.SettingsState.PhotoUploadsEnabled);
            }
        }

        [Fact]
        public void A_state_signed_out_of_after_its_working_backup_is_not_loaded_again()
        {
            using (var shell = new Shell())
            {
                var store = shell.Store;
                store.Dispatch(new PhotoUploadsEnabledChangedMessage(true));
                Assert.True(Shell.PumpUntil(() => shell.Saved("AppState")?.Contains("\"PhotoUploadsEnabled\":true") == true, 15));
                // What the persistence's working backup does 30 seconds after a change.
                Assert.True(new JsonPersistor(Mvx.Resolve<IDataStore>(), shell.Analytics).SaveWorkingBackup(store.State));

                // Signing out must remove the main file and also keep the backup from being
                // loaded. The restarted store below would otherwise show uploads on.
                store.Dispatch(new UserSignedOut());
                Assert.True(Shell.PumpUntil(() => !File.Exists(shell.CacheFile("AppState"))));

                using (var restarted = new Shell(shell.Root))
                {
                    Assert.False(restarted.Store.State.SettingsState.PhotoUploadsEnabled);
                }
            }
        }

        /// <summary>
        /// With false, the control case, the action's late message applies. With true, the sign-out
        /// comes between the action's start and its dispatch, and the message must be dropped.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void What_an_async_action_dispatches_after_a_sign_out_is_dropped(bool signOut)
        {
            using (var shell = new Shell())
            {
                var store = shell.Store;
                var action = new LateAction();
                store.Dispatch(action);
                if (signOut) store.Dispatch(new UserSignedOut());
                // This condition never holds, so the call just pumps for 0.3 to let both
                // dispatches settle before the gate opens.
                Shell.PumpUntil(() => false, 0.3);

                action.Gate.SetResult(true);

                // When the message is dropped, PumpUntil runs out its 1 and returns false, which
                // matches !signOut.
                Assert.Equal(!signOut, Shell.PumpUntil(() => store.State.SettingsState.PhotoUploadsEnabled, 1));
            }
        }

        /// <summary>Waits for its gate, then turns photo uploads on.</summary>
        private class LateAction : AsyncAction<AppState>
        {
            /// <summary>
            /// Execute cannot dispatch until the test completes this.
            /// </summary>
            public TaskCompletionSource<bool> Gate { get; } = new TaskCompletionSource<bool>();
            public LateAction() : base(nameof(LateAction)) { }

            public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
            {
                await Gate.Task;
                dispatch(new PhotoUploadsEnabledChangedMessage(true));
            }
        }

        /// <summary>
        /// Both steps share one queue, so the second cannot start until the first finishes. A plain
        /// message dispatched meanwhile must still be reduced.
        /// </summary>
        [Fact]
        public void Queued_actions_of_one_queue_run_one_after_another_while_the_store_goes_on()
        {
            using (var shell = new Shell())
            {
                var store = shell.Store;
                var first = new QueuedStep();
                var second = new QueuedStep();
                store.Dispatch(first);
                store.Dispatch(second);
                Assert.True(Shell.PumpUntil(() => first.Started.Task.IsCompleted));

                var time = DateTimeOffset.Now.AddHours(1);
                store.Dispatch(new SetNextUpdateTimeMessage(time));
                Assert.True(Shell.PumpUntil(() => store.State.UpdateState.NextUpdateTime == time));
                // The store has reduced a later message, yet the second step is still waiting
                // behind the first.
                Assert.False(second.Started.Task.IsCompleted);

                first.Gate.SetResult(true);
                Assert.True(Shell.PumpUntil(() => second.Started.Task.IsCompleted));
            }
        }

        /// <summary>A step of one queue: tells when it starts, then waits for its gate.</summary>
        private class QueuedStep : QueuedAsyncAction<AppState>
        {
            public TaskCompletionSource<bool> Started { get; } = new TaskCompletionSource<bool>();
            public TaskCompletionSource<bool> Gate { get; } = new TaskCompletionSource<bool>();
            /// <summary>
            /// The shared queue name "steps" is what puts both instances in one queue.
            /// </summary>
            public QueuedStep() : base(nameof(QueuedStep), "steps") { }

            public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
            {
                // This lets the test see the exact moment the queue starts this step.
                Started.SetResult(true);
                await Gate.Task;
            }
        }

        /// <summary>
        /// Both a sign-out and a sign-in are fed to the same reducer test.
        /// </summary>
        public static TheoryData<Message> SignInOrOut => new TheoryData<Message>
        {
            new UserSignedOut(),
            new UserSignedIn("user@company.example", false, false, false)
        };

        [Theory, MemberData(nameof(SignInOrOut))]
        public void Reducing_a_sign_in_or_out_drops_the_previous_users_state(Message message)
        {
            // The previous state carries both a load exception and a changed setting, so the test
            // can see that both are gone.
            var previous = new AppState(new IOException("load"));
            previous.SettingsState.PhotoUploadsEnabled = true;

            var next = AppState.Reduce(previous, message);

            // The reducer must return a new state, not the mutated previous one.
            Assert.NotSame(previous, next);
            Assert.Null(next.LoadException);
            Assert.False(next.SettingsState.PhotoUploadsEnabled);
        }

        [Fact]
        public void A_component_message_reaches_only_the_component_state()
        {
            var state = new AppState();

            // The return values are ignored and the asserts read the same instance. These messages
            // must therefore change it in place.
            AppState.Reduce(state, new ComponentPhotoUploadsMessage());
            AppState.Reduce(state, new ShareBoreholeViewStarted());

            Assert.False(state.SettingsState.PhotoUploadsEnabled);
            Assert.True(state.ComponentState.ShareBoreholeState.IsBusy);
        }

        /// <summary>A settings message that is also marked for the component state only.</summary>
        private class ComponentPhotoUploadsMessage : PhotoUploadsEnabledChangedMessage, IComponentMessage
        {
            /// <summary>
            /// base(true) would turn uploads on if the message reached the settings reducer, so a
            /// false flag shows it was kept from there.
            /// </summary>
            public ComponentPhotoUploadsMessage() : base(true) { }
        }
    }
}
