/*
 * Groups every per-borehole mineral class mapping that shares one title into a single selectable
 * display row, and keeps that row's data flag and class list in step with those mappings. Mappings
 * are added through Register, which checks the title and subscribes to each mapping's
 * HasDataChanged event. Each event re-ORs HasData across all registered mappings, and a change of
 * HasData rebuilds the ClassNumbers text through GetClassNumbers. The mineral lock decides whether
 * editing and mass moving are offered. The two commands close the options menu and then dispatch a
 * message through the callback given at construction, and Dispose detaches the event handlers.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

#endregion

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels
{
    public class MineralGroupDisplayModel : MvxNotifyPropertyChanged, ISelectableListItem, IDisposable
    {
        #region Properties

        #region Selection

        private bool _isSelected;

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Equal values return early, so bindings get a change event only when the
                // selection actually flips.
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => IsSelected);
            }
        }

        #endregion

        private bool _isMoreOptionsOpen;

        /// <summary>
        /// This flag tracks whether the row's extra-options menu is open; both command handlers set
        /// it to false before dispatching, so choosing an action closes the menu.
        /// </summary>
        public bool IsMoreOptionsOpen
        {
            get
            {
                return _isMoreOptionsOpen;
            }
            set
            {
                if (_isMoreOptionsOpen == value)
                {
                    return;
                }
                _isMoreOptionsOpen = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => IsMoreOptionsOpen);
            }
        }

        /// <summary>
        /// Mass moving is offered under the same condition as editing: only while a lock is set and
        /// it reports IsMine.
        /// </summary>
        public bool CanMassMoveMinerals
        {
            get { return CanEdit; }
        }

        #region MineralLock

        private IProjectMineralLockData mineralLock;

        public IProjectMineralLockData MineralLock
        {
            get
            {
                return mineralLock;
            }
            set
            {
                // CanEdit and CanMassMoveMinerals are computed from the lock and have no setters,
                // so a new lock must raise notifications for them as well as for MineralLock
                // itself.
                if (Equals(mineralLock, value))
                {
                    return;
                }
                mineralLock = value;
                RaisePropertyChanged(() => CanEdit);
                RaisePropertyChanged(() => CanMassMoveMinerals);
                RaisePropertyChanged(() => MineralLock);
                RaisePropertiesChanged();
            }
        }

        /// <summary>
        /// A null lock means the row is not editable, so the result is true only when a lock is
        /// present and its IsMine is true.
        /// </summary>
        public bool CanEdit => MineralLock?.IsMine ?? false;

        private void RaisePropertiesChanged()
        {
            RaisePropertyChanged(() => MineralLock);
            RaisePropertyChanged(() => CanEdit);
            RaisePropertyChanged(() => CanMassMoveMinerals);
        }

        /// <summary>
        /// Each read of this property returns a new command object that wraps the handler.
        /// </summary>
        public System.Windows.Input.ICommand MassMoveMineralsCommand => new MvxCommand(MassMoveMineralsCommandHandler);

        public System.Windows.Input.ICommand SelectAllClassesInMineralCommand => new MvxCommand(SelectAllClassesInMineralCommandHandler);

        private void MassMoveMineralsCommandHandler()
        {
            IsMoreOptionsOpen = false;

            // The message carries only the stored project id, not this row.
            dispatch.Invoke(new Messages.ShowMassMoveMineralsDialog(projectId));
        }

        private void SelectAllClassesInMineralCommandHandler()
        {
            IsMoreOptionsOpen = false;

            // Unlike the mass-move message, this action carries this row along with the project
            // id, which identifies the mineral whose classes are meant.
            dispatch.Invoke(Actions.ActionCreator.SelectAllClassesInMineral(ProjectId, this));
        }

        #endregion

        #region Project Minerals

        private string projectId;

        public string ProjectId { get { return projectId; } }

        /// <summary>
        /// Every entry has this row's Title, because Register enforces it; HasData recomputation,
        /// GetClassNumbers and Dispose all walk this list.
        /// </summary>
        private readonly List<EditableMineralClassMappingDisplay> registeredMineralMapping = new List<EditableMineralClassMappingDisplay>();

        #endregion

        #endregion

        private readonly Action<Redux.Message> dispatch;

        /// <summary>
        /// Both values are stored as given, and the command handlers invoke dispatch with no null
        /// check.
        /// </summary>
        public MineralGroupDisplayModel(string projectId, Action<Redux.Message> dispatch)
        {
            this.dispatch = dispatch;
            this.projectId = projectId;
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method 
        // does not get called.
        ~MineralGroupDisplayModel()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }


        private Action<bool> selectionChanged;
        public Action<bool> SelectionChanged
        {
            get
            {
                return selectionChanged;
            }
            set
            {
                if (Equals(selectionChanged, value))
                {
                    return;
                }
                selectionChanged = value;
                RaisePropertyChanged();
            }
        }


        private HaveColour _colour;

        public HaveColour Colour
        {
            get
            {
                return _colour;
            }
            set
            {
                if (_colour == value)
                {
                    return;
                }
                _colour = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => Colour);
            }
        }
        private bool _hasData;

        public bool HasData
        {
            get
            {
                return _hasData;
            }
            set
            {
                if (_hasData == value)
                {
                    return;
                }
                _hasData = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => HasData);

                // ClassNumbers is rebuilt only when HasData actually changes; if a mapping's class
                // data changes while the overall flag stays the same, the text is left as it was.
                ClassNumbers = GetClassNumbers();
            }
        }

        #region Editable Properties

        /// <summary>
        /// Register compares against this title, so it has to be set before any mapping is
        /// registered.
        /// </summary>
        private string title;

        /// <summary>
        /// Editable
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                // The comparison is ordinal and case-sensitive, so a change only in letter case
                // still counts as a new value and raises a notification.
                if (String.Equals(title, value, StringComparison.Ordinal))
                    return;
                title = value;
                RaisePropertyChanged();
            }
        }

        private string shortCode;

        /// <summary>
        /// Editable
        /// </summary>
        public string ShortCode
        {
            get { return shortCode; }
            set
            {
                if (String.Equals(shortCode, value, StringComparison.Ordinal))
                    return;
                shortCode = value;
                RaisePropertyChanged();
            }
        }

        private string description;

        /// <summary>
        /// Editable
        /// </summary>
        public string Description
        {
            get { return description; }
            set
            {
                if (String.Equals(description, value, StringComparison.Ordinal))
                    return;
                description = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// This holds the text built by GetClassNumbers; it stays null until HasData first changes,
        /// because the HasData setter is the only place in this class that assigns it.
        /// </summary>
        private string _classNumbers;

        public string ClassNumbers
        {
            get
            { return _classNumbers; }
            set
            {
                if (String.Equals(_classNumbers, value, StringComparison.Ordinal))
                    return;
                _classNumbers = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => ClassNumbers);
            }
        }

        #endregion

        /// <summary>
        /// The sender and event value are ignored, and the flag is recomputed from all registered
        /// mappings, with a null HasData counting as false; for example, mappings reporting true,
        /// null and false give HasData = true.
        /// </summary>
        private void HandleHasDataChanged(object sender, bool? e)
        {
            bool hasData = false;
            foreach (EditableMineralClassMappingDisplay editableMineralClassMappingDisplay in registeredMineralMapping)
            {
                hasData |= editableMineralClassMappingDisplay.HasData.GetValueOrDefault();
            }

            HasData = hasData;
        }

        public IReadOnlyList<EditableMineralClassMappingDisplay> RegisteredMineralMapping => registeredMineralMapping;
        internal void Register(EditableMineralClassMappingDisplay mineralMapping)
        {
            // Register rejects a mapping whose title differs from this group's, so one group never
            // mixes minerals; the string operator makes the check case-sensitive.
            if (Title != mineralMapping.Title)
            {
                throw new Exception("Code isn't implemented correctly");
            }
            registeredMineralMapping.Add(mineralMapping);

            // This subscription is what lets later data changes in a mapping update HasData;
            // registering does not recompute HasData itself, so callers set it afterwards, as
            // ConvertToMineralGroup does.
            mineralMapping.HasDataChanged += HandleHasDataChanged;
        }

        #region IDisposable Support
        // Track whether Dispose has been called.
        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path detaches the handlers, and when reached from the finalizer
        /// nothing but the flag is set; the registered list is kept, and any later call does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    foreach (EditableMineralClassMappingDisplay editableMineralClassMappingDisplay in registeredMineralMapping)
                    {
                        editableMineralClassMappingDisplay.HasDataChanged -= HandleHasDataChanged;
                    }
                }
                disposed = true;
            }
        }

        #endregion


        /// <summary>
        /// Collects the Number of every class entry whose HasData is true across all registered
        /// mappings, removes duplicates and sorts ascending, then writes one "Class N" per line
        /// with no trailing newline; for example, entries numbered 3, 1 and 3 with data give "Class
        /// 1" and "Class 3" on two lines.
        /// </summary>
        public string GetClassNumbers()
        {
            List<int> distinctClassNumbers = new List<int>();
            foreach (EditableMineralClassMappingDisplay editableMineralClassMappingDisplay in registeredMineralMapping)
            {
                distinctClassNumbers.AddRange(
                    editableMineralClassMappingDisplay.ClassNumbers.Where(x => x.HasData.GetValueOrDefault())
                        .Select(x => x.Number));
            }

            List<int> distinctOrderedClassNumbers =
                distinctClassNumbers.Distinct().OrderBy(x => x).ToList();

            if (distinctOrderedClassNumbers == null || distinctOrderedClassNumbers.Count == 0)
            {
                // An empty result yields this fixed message instead of an empty string.
                return "No classes found.";
            }

            StringBuilder returnString = new StringBuilder();
            // The loop stops one short of the end, so the last number is appended without a
            // trailing Environment.NewLine.
            for (int i = 0; i < distinctOrderedClassNumbers.Count - 1; i++)
            {
                returnString.Append("Class " + distinctOrderedClassNumbers[i] + Environment.NewLine);
            }
            returnString.Append("Class " + distinctOrderedClassNumbers[distinctOrderedClassNumbers.Count - 1]);
            return returnString.ToString();
        }
    }
}
