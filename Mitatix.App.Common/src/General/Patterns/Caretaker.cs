using System;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.General.Patterns
{
    /// <summary>
    /// A class that manages multiple <seealso cref="Memento"/> objects to allow undo and redo functionality, 
    /// recieves an <seealso cref="IOriginator"/>. 
    /// </summary>
    /// <remarks>
    /// Derive from this class to use generics instead. Constructor needs to 
    /// call <seealso cref="Caretaker(IOriginator, int)"/>
    /// </remarks>
    public abstract class Caretaker
    { 
        /// <summary>
        /// history holds older snapshots oldest first and future holds undone ones, with current
        /// outside both lists.
        /// </summary>
        private readonly int historySize;
        private readonly IOriginator originator;
        private IMemento current;

        private List<IMemento> future = new List<IMemento>();
        private List<IMemento> history = new List<IMemento>();

        public Caretaker(IOriginator originator, int historySize = 10)
        {
            this.historySize = historySize;
            this.originator = originator;
        }

        /// <summary>
        /// If the originator allows a snapshot to be created, the currently held
        /// snapshot (if exists) is added to the history, and the history is trimmed if
        /// it exceeds the max history size. The new snapshot becomes the 'current'
        /// snapshot. Future history is always cleared in this situation.
        /// </summary>
        public void Backup()
        {
            if (!originator.CanCreateSnapshot) { return;}
            var snapshot = originator.CreateSnapshot();

            // The first Backup only sets current, and an unchanged snapshot leaves both lists
            // alone, so repeated identical backups do not fill history.
            if (current is object && !snapshot.Equals(current))
            {
                future.Clear();
                history.Add(current);
                // Drops the oldest entries so that at most historySize remain, e.g. 12 entries
                // with size 10 removes the first 2.
                if (history.Count > historySize)
                {
                    history.RemoveRange(0,
                        history.Count - historySize);
                }
            }

            current = snapshot;
        }

        public bool CanUndo => history.Count > 0;

        public void Undo()
        {
            if (history.Count > 0)
            {
                future.Add(current);
                var snapshot = history.Last();
                // Restores the older snapshot and makes it current, while the state being left is
                // pushed to future for Redo.
                snapshot.Restore();

                history.Remove(snapshot);
                current = snapshot;
            }
        }

        public bool CanRedo => future.Count > 0;

        public void Redo()
        {
            if (future.Count > 0)
            {
                history.Add(current);
                var snapshot = future.Last();
                snapshot.Restore();

                future.Remove(snapshot);
                current = snapshot;
            }
        }

        /// <summary>
        /// current is kept, so the next differing Backup still records it as history.
        /// </summary>
        public void Clear()
        {
            future.Clear();
            history.Clear();
        }
    }
}
