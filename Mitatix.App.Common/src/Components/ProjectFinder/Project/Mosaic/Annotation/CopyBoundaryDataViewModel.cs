/*
 * A dialog view model for copying a boundary view configuration into either a new log category or
 * an existing annotation group. The constructor reads the current project and borehole from the
 * store's navigation state. It fills the target list with a placeholder entry followed by that
 * project's existing groups, and starts with a new category named after the source title.
 * CopyCommand validates the choices and dispatches a CopyBoundaryDataAction whose callbacks close
 * the dialog on success or show the exception message on failure.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.General.Extensions;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation
{
    public class CopyBoundaryDataViewModel : MvxComponent<AppState>
    {
        private readonly BoundaryViewConfig _toCopy;
        private readonly string _boreholeId;
        private readonly string _projectId;

        /// <summary>
        /// Fixed labels offered for the kind of boundary data to copy; the constructor's reportType
        /// is stored as given, even when it matches none of these.
        /// </summary>
        public IEnumerable<string> SelectableBoundaryTypes { get; } = new List<string>
        {
            "Boundary Report",
            "Lithology",
            "Borehole Zones"
        };

        public string SelectedBoundaryType
        {
            get => _selectedBoundaryType;
            set
            {
                // A value differing only in letter case counts as unchanged and is ignored.
                if (string.Equals(_selectedBoundaryType, value, StringComparison.OrdinalIgnoreCase))
                    return;

                _selectedBoundaryType = value;

                // CopyCommand builds a new MvxCommand on every read, so raising its change makes
                // bindings fetch a fresh command after the input changes.
                RaisePropertyChanged(() => CopyCommand);
                RaisePropertyChanged(() => SelectedBoundaryType);
            }
        }

        public ObservableCollection<AnnotationGroupDefinition> TargetableGroups { get; } =
            new ObservableCollection<AnnotationGroupDefinition>();

        /// <summary>
        /// A placeholder group that stands for "create a new category"; IsNew compares against this
        /// exact instance.
        /// </summary>
        private AnnotationGroupDefinition _newGroup = new AnnotationGroupDefinition
        {
            Name = "-- New Log Category --"
        };

        public string Name
        {
            get => _name;
            set
            {
                // A rename that changes only letter case is ignored.
                if (string.Equals(_name, value, StringComparison.OrdinalIgnoreCase))
                    return;

                _name = value;

                RaisePropertyChanged(() => CopyCommand);
                RaisePropertyChanged(() => Name);
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public string Error
        {
            get => _error;
            set
            {
                if (string.Equals(_error, value, StringComparison.OrdinalIgnoreCase))
                    return;

                _error = value;

                RaisePropertyChanged(() => Error);
            }
        }

        public AnnotationGroupDefinition TargetGroup
        {
            get => _targetGroup;
            set
            {
                if (Equals(_targetGroup, value))
                {
                    return;
                }

                _targetGroup = value;

                RaisePropertyChanged(() => IsNew);
                RaisePropertyChanged(() => CopyCommand);
                RaisePropertyChanged(() => TargetGroup);
            }
        }

        /// <summary>
        /// Null is treated like the placeholder, so clearing the selection still means a new
        /// category.
        /// </summary>
        public bool IsNew => TargetGroup == _newGroup || TargetGroup == null;
        private string _name;
        private bool _isBusy;
        private string _error;
        private AnnotationGroupDefinition _targetGroup;
        private string _selectedBoundaryType;

        public CopyBoundaryDataViewModel(IStore<AppState> store, BoundaryViewConfig toCopy, string reportType) : base(store)
        {
            _toCopy = toCopy;
            SelectedBoundaryType = reportType;
            _projectId = store.State.NavigationState.ProjectId;
            _boreholeId = store.State.NavigationState.BoreholeId;

            // The placeholder goes in first so it heads the list, ahead of the name-sorted
            // existing groups.
            TargetableGroups.Add(_newGroup);

            // A project with no annotation state entry offers only the placeholder.
            if (Store.State.AnnotationState.ProjectAnnotationStates.ContainsKey(_projectId))
            {
                foreach (var group in Store.State.AnnotationState.ProjectAnnotationStates[_projectId].AnnotationGroupDefinitions.OrderBy(x => x.Name))
                {
                    TargetableGroups.Add(group);
                }
            }

            TargetGroup = _newGroup;
            // For example, a source titled "Faults" gives the default name "Faults copy".
            Name = toCopy.Title + " copy";
        }

        /// <summary>
        /// The dialog ignores later store changes, so the target list stays as it was built at
        /// construction.
        /// </summary>
        protected override void Update(AppState state)
        {
        }

        public ICommand CopyCommand => new MvxCommand(() =>
        {
            // The name is only checked when creating a new category; copying into an existing
            // group ignores it for validation.
            if (IsNew && string.IsNullOrWhiteSpace(Name))
            {
                Error = "Please enter a name for the log category.";
                return;
            }

            // An exact, case-sensitive match against every listed name, including the
            // placeholder's own text.
            if (IsNew && TargetableGroups.Any(x => x.Name == Name))
            {
                Error = $"A category named \"{Name}\" already exists, please enter a different name.";
                return;
            }

            // An existing group is accepted only if it has no SchemaGroupId or that id equals its
            // own _id.
            if (!IsNew && TargetGroup.SchemaGroupId != null && TargetGroup.SchemaGroupId != TargetGroup._id)
            {
                Error = $"\"{TargetGroup.Name}\" cannot be copied into because it does not manage its own schema.";
                return;
            }

            Error = null;
            IsBusy = true;
            // A null target group in the action means a new category named Name is to be created.
            Dispatch(new CopyBoundaryDataAction(
                _toCopy,
                SelectedBoundaryType,
                !IsNew ? TargetGroup : null,
                Name, _projectId, _boreholeId, () =>
                {
                    Close(this);
                },
                exception =>
                {
                    // On failure the busy flag is cleared and the dialog stays open so the user
                    // can retry.
                    IsBusy = false;
                    Error = exception.NiceMessage();
                }));
        });

        public ICommand CancelCommand => new MvxCommand(() => { Close(this); });
    }
}
