/*
 * Saves the store's state to disk once activity settles. Each handled message stops both timers,
 * and they restart only if they were running before or if the message triggers persistence. The
 * 5-second timer writes the main save and the 30-second timer writes a working backup, each on a
 * thread-pool task. A clear message deletes the save instead.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using Mitatix.App.Wpf.Telemetries;

namespace Mitatix.App.Common.Redux.Middleware
{
    public class PersistanceMiddleware<T> : IMiddleware<T>
    {
        private readonly JsonPersistor _persistor;
        private readonly DispatcherTimer _timer;
        private readonly DispatcherTimer _workingBackupTimer;

        /// <summary>
        /// Latest state seen after a message. The save and delete methods write this and skip while
        /// it is null.
        /// </summary>
        private T _lastState;

        public PersistanceMiddleware(IDataStore dataStore, IExternalAnalytics analytics)
        {
            _persistor = new JsonPersistor(dataStore, analytics);
            _timer = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 5)
            };
            // Stops itself so that one tick saves once. Another save needs Handle to start the
            // timer again.
            _timer.Tick += (o, e) =>
            {
                _timer.Stop();
                // SaveToDisk runs off the dispatcher thread and writes _lastState as it is at that
                // moment.
                Task.Run(() => SaveToDisk());
            };

            _workingBackupTimer = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 30)
            };
            _workingBackupTimer.Tick += (o, e) =>
            {
                _workingBackupTimer.Stop();
                Task.Run(() => SaveBackupToDisk());
            };
        }

        public void Handle(IStore<T> store, Action<Message> next, Message message)
        {
            // Remembering whether the timers ran lets each message restart the countdown, which
            // debounces the save. Example: with the timer running, messages at 0s and 3s lead to a
            // save at 8s.
            var timerRunning = _timer.IsEnabled;
            var backupTimerRunning = _workingBackupTimer.IsEnabled;
            _timer.Stop();
            _workingBackupTimer.Stop();
            // next runs before _lastState is read, so the stored state includes whatever next
            // changed.
            next(message);
            _lastState = store.State;
            // Returns with both timers stopped, so no save of the cleared state is left pending.
            if (message is IPersistenceClear)
            {
                DeleteSave();
                return;
            }

            // Trigger messages arm both timers, and so does any message whose class name contains
            // "Success" in any case, for example a class named FetchSuccess.
            if (message is IPersistenceTrigger || (message?.GetType().Name.Contains("Success", StringComparison.OrdinalIgnoreCase) ?? false))
            {
                timerRunning = true;
                backupTimerRunning = true;
            }

            if (timerRunning)
            {
                _timer.Start();
            }

            if (backupTimerRunning)
            {
                _workingBackupTimer.Start();
            }
        }

        public void Initialize(IStore<T> store)
        {
        }

        public T GetState()
        {
            // Reads the persisted T back through JsonPersistor. It does not depend on the timers
            // or on _lastState.
            return _persistor.Get<T>();
        }

        /// <summary>
        /// Public, so callers can force a save directly. Stopping the timer keeps a pending tick
        /// from saving again.
        /// </summary>
        public void SaveToDisk()
        {
            if (_lastState == null)
            {
                return;
            }
            _timer.Stop();
            _persistor.Save(_lastState);
        }

        private void DeleteSave()
        {
            if (_lastState == null)
            {
                return;
            }
            _timer.Stop();
            // Hands the last seen state to Delete, so nothing is deleted before the first message.
            _persistor.Delete(_lastState);
        }

        private void SaveBackupToDisk()
        {
            if (_lastState == null)
            {
                return;
            }
            _workingBackupTimer.Stop();
            _persistor.SaveWorkingBackup(_lastState);
        }
    }
}
