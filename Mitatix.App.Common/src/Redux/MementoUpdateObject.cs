/*
 * Adds undo and redo history to an UpdateObject by acting as the originator for a caretaker built
 * with a history size of 10. A snapshot holds a JSON deep copy of Object plus ModifiedDate and
 * LastUpdated. Backup, Undo, Redo, ClearBackups and the CanUndo and CanRedo flags all delegate to
 * that caretaker, which is handed this instance as its originator. CompareEquals checks a snapshot
 * against the live state.
 */
using Newtonsoft.Json;
using System;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.General.Patterns;

namespace Mitatix.App.Common.Redux
{
    public class MementoUpdateObject<T> : UpdateObject<T>, IOriginator where T : new()
    {
        private readonly UpdateObjectCaretaker caretaker;

        public MementoUpdateObject() : base()
        {
            caretaker = new UpdateObjectCaretaker(this);
        }

        public MementoUpdateObject(T obj) : base(obj)
        {
            caretaker = new UpdateObjectCaretaker(this);
        }

        /// <summary>
        /// Snapshots are only possible while Object is set.
        /// </summary>
        public bool CanCreateSnapshot => Object != null;

        public IMemento CreateSnapshot()
        {
            return new Memento(this, Object, ModifiedDate, LastUpdated);
        }

        public void Undo()
        {
            caretaker.Undo();
        }

        public void Redo()
        {
            caretaker.Redo();
        }

        public void Backup()
        {
            caretaker.Backup();
        }

        public void ClearBackups()
        {
            caretaker.Clear();
        }

        /// <summary>
        /// Returns false for any IMemento not created by this class; otherwise LastUpdated,
        /// ModifiedDate and Object must all match.
        /// </summary>
        public bool CompareEquals(IMemento mem)
        {
            if (!(mem is Memento memento)) {
                return false;
            }

            return ((memento.LastUpdated == LastUpdated) &&
                    (memento.ServerModifiedDate == ModifiedDate) &&
                    (memento.Object.Equals(Object)));
        }

        public bool CanRedo => caretaker.CanRedo;

        public bool CanUndo => caretaker.CanUndo;

        private class UpdateObjectCaretaker : Caretaker
        {
            /// <summary>
            /// Both constructors pass only the originator, so every history here uses the default
            /// size of 10.
            /// </summary>
            public UpdateObjectCaretaker(IOriginator originator, int historySize = 10) 
                : base(originator, historySize) { }
        }

        private class Memento : IMemento
        {
            private readonly MementoUpdateObject<T> originator;

            public Memento(MementoUpdateObject<T> originator,
                T Object,
                DateTime? ServerModifiedDate,
                DateTime? LastUpdated)
            {
                // Cloning keeps later edits to the live Object from changing this snapshot.
                this.Object = Object.CloneJson();
                this.originator = originator;
                this.ServerModifiedDate = ServerModifiedDate;
                this.LastUpdated = LastUpdated;
            }

            public T Object { get; }
            public DateTime? ServerModifiedDate { get; }
            public DateTime? LastUpdated { get; }

            public void Restore()
            {
                // Only ModifiedDate and Object are written back; the originator's LastUpdated
                // stays as it is.
                originator.ModifiedDate = ServerModifiedDate;
                // Restoring a fresh clone lets the same snapshot be restored again without sharing
                // an instance with the live state.
                originator.Object = Object.CloneJson();
            }

            /// <summary>
            /// Compares the two snapshot objects by their JSON text, so distinct but structurally
            /// equal objects match; the dates are not compared.
            /// </summary>
            public bool Equals(IMemento mem)
            {
                if (!(mem is Memento memento)) {
                    return false;
                }

                var state = JsonConvert.SerializeObject(Object);
                var memState = JsonConvert.SerializeObject(memento.Object);

                return memState.Equals(state);
            }
        }
    }
}
