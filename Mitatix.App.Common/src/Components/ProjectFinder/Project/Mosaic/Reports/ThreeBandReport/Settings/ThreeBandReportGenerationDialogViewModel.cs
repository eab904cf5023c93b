/*
 * Runs the final step (index 3) of the three-band report wizard, which generates boundary reports
 * either for one borehole or across the whole project. Update copies the ids from the shared
 * wizard context and reads the project's share permission from the store. The project-level flags
 * are computed from that permission and from whether the red, green and blue linked depth reports
 * are private. The selection toggles write straight into the context and re-raise
 * CanCreateBoundaryReport. The create command sets IsBusy and dispatches one of two actions. Their
 * completion callbacks clear IsBusy, then either show the exception or pass the context to
 * DoneCallback.
 */
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Actions;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.General.Extensions;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings
{
    public class ThreeBandReportGenerationDialogViewModel : Step<AppState, ThreeBandReportWizardContext>
    {
        /// <summary>
        /// Both ids are re-copied from Context by Initialize on every Update, so they follow
        /// whatever the earlier wizard steps stored.
        /// </summary>
        private string _projectId;
        private string _boreholeId;
        public override string Label => "Generate Report";
        public override int Index => 3;

        /// <summary>
        /// Rebuilt from Context.Boundaries in OnResume with one entry per title, so boundaries that
        /// share a title appear once here.
        /// </summary>
        public ObservableCollection<BoundaryDisplay> UniqueBoundaries { get; } = new ObservableCollection<BoundaryDisplay>();

        public ThreeBandReportGenerationDialogViewModel(IStore<AppState> store) : base(store)
        {
        }

        /// <summary>
        /// Full boundary list, which can repeat titles; CanCreateBoundaryReport checks it is
        /// non-empty.
        /// </summary>
        public IEnumerable<BoundaryDisplay> Boundaries => Context?.Boundaries;

        private bool _hasShareRights;
        public bool HasShareRights
        {
            get => _hasShareRights;
            // Each raised property below reads HasShareRights, so one change refreshes every
            // dependent binding; the equality guard skips all notifications when the value is
            // unchanged.
            private set
            {
                if (_hasShareRights == value)
                {
                    return;
                }

                _hasShareRights = value;
                RaisePropertyChanged(() => CanCreateProjectLevelBoundaryReport);
                RaisePropertyChanged(() => CanOverrideProjectLevelBoundaryReport);
                RaisePropertyChanged(() => CanCreateBoundaryReport);
                RaisePropertyChanged(() => CanCreateNonExistingProjectLevelBoundaryReport);
                RaisePropertyChanged(() => CreateProjectLevelBoundaryReportErrorMessage);
                RaisePropertyChanged(() => HasShareRights);
            }
        }

        /// <summary>
        /// Activation depends entirely on the context having what generation needs.
        /// </summary>
        public override bool CanActivate(ThreeBandReportWizardContext result)
        {
            return result.CanActivateGeneration();
        }

        public void Initialize(ThreeBandReportWizardContext result)
        {
            _projectId = result.ProjectId;
            _boreholeId = result.BoreholeId;
        }

        /// <summary>
        /// Initialize runs first so _projectId reflects the current context before the lookup; if
        /// the project isn't found, HasShareRights keeps its previous value, false by default.
        /// </summary>
        protected override void Update(AppState state)
        {
            Initialize(Context);

            var project = state.GetProject(_projectId);
            if (project != null)
            {
                HasShareRights = project.PermissionSet.CanShareReports;
            }
        }

        public ICommand CreateBoundaryReportCommand => new MvxCommand(CreateBoundaryReportCommandHandler);

        /// <summary>
        /// A previous failure is cleared before each attempt. The borehole branch wins when both
        /// selections are true, and nothing is dispatched when neither is.
        /// </summary>
        private void CreateBoundaryReportCommandHandler()
        {
            Exception = null;

            if (IsBoreholeReportSelected)
            {
                CreateBoundaryReportForBorehole();
            }
            else if (IsProjectReportSelected)
            {
                CreateBoundaryReportForProject();
            }
        }

        private void CreateBoundaryReportForBorehole()
        {
            // The file store is resolved from the MvvmCross container on every call and handed to
            // the action.
            var fileStore = MvvmCross.Platform.Mvx.Resolve<IMvxFileStore>();

            IsBusy = true;
            // Completion arrives through OnBoreholeCreateCompleted, which clears IsBusy whether
            // the action succeeds or fails.
            Dispatch(new CreateNewBoundaryReportAction(Context, fileStore, null, OnBoreholeCreateCompleted));
        }

        private void CreateBoundaryReportForProject()
        {
            var fileStore = MvvmCross.Platform.Mvx.Resolve<IMvxFileStore>();

            IsBusy = true;
            // Raised right after IsBusy turns true so the create button disables while the
            // project-wide action runs.
            RaisePropertyChanged(() => CanCreateBoundaryReport);
            // The callback's shape matches OnCreateCompleted: clear busy, show the error, or
            // finish the wizard with the context on success.
            Dispatch(new ProcessCreateBoundaryReportsForProjectAction(Context, fileStore, null, ex =>
            {
                IsBusy = false;
                if (ex != null)
                {
                    Exception = ex;
                    RaisePropertyChanged(() => Exception);
                }
                else
                {
                    RaisePropertyChanged(() => CanCreateBoundaryReport);
                    DoneCallback?.Invoke(Context);
                }
            }));
        }

        /// <summary>
        /// Other steps write to the shared context, so the unique list is rebuilt and every
        /// property re-raised to make the bindings read fresh values.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            UniqueBoundaries.Clear();

            Context.Boundaries.DistinctBy(b => b.Title).ForEach(b => UniqueBoundaries.Add(b));

            this.RaiseAllPropertiesChanged();
        }

        public string ReportName => Context?.ReportName;

        public string ReportDescription => Context?.ReportDescription;

        /// <summary>
        /// Exposed as text for display, e.g. three distinct titles give "3", and an empty
        /// collection gives "0".
        /// </summary>
        public string UniqueBoundariesCount => (UniqueBoundaries?.Count ?? 0).ToString();

        private Exception _exception;
        public Exception Exception
        {
            get => _exception;
            set
            {
                if (Equals(_exception, value))
                {
                    return;
                }

                _exception = value;

                RaisePropertyChanged(() => Exception);
            }
        }


        public bool IsBoreholeReportSelected
        {
            get => Context.IsBoreholeReportSelected;
            // Writes through to the context so the choice persists across wizard navigation.
            set
            {
                if (IsBoreholeReportSelected == value)
                {
                    return;
                }

                Context.IsBoreholeReportSelected = value;
                RaisePropertyChanged(nameof(IsBoreholeReportSelected));
                RaisePropertyChanged(nameof(CanCreateBoundaryReport));
                // The getter builds a new MvxCommand on each read, so raising it makes bindings
                // fetch a fresh command and re-query its state.
                RaisePropertyChanged(() => CreateBoundaryReportCommand);
            }
        }

        public bool IsProjectReportSelected
        {
            get => Context.IsProjectReportSelected;
            set
            {
                if (IsProjectReportSelected == value)
                {
                    return;
                }

                Context.IsProjectReportSelected = value;
                RaisePropertyChanged(nameof(IsProjectReportSelected));
                RaisePropertyChanged(nameof(CanCreateBoundaryReport));
                RaisePropertyChanged(() => CreateBoundaryReportCommand);
            }
        }

        public bool IsReplaceReportsSelected
        {
            get => Context.IsReplaceReportsSelected;
            set
            {
                if (IsReplaceReportsSelected == value)
                {
                    return;
                }

                Context.IsReplaceReportsSelected = value;
                RaisePropertyChanged(nameof(IsReplaceReportsSelected));
                RaisePropertyChanged(nameof(CanCreateBoundaryReport));
            }
        }

        public bool IsCreateIfNotExistSelected
        {
            get { return Context.IsCreateIfNotExistSelected; }
            set
            {
                if (IsCreateIfNotExistSelected == value)
                {
                    return;
                }

                Context.IsCreateIfNotExistSelected = value;
                RaisePropertyChanged(nameof(IsCreateIfNotExistSelected));
                RaisePropertyChanged(nameof(CanCreateBoundaryReport));
            }
        }

        /// <summary>
        /// Each band must have a selected report whose IsPrivate is exactly false. A missing band
        /// or missing report yields null, which is not == false. Example: share rights true, Red
        /// and Green public, Blue null gives false.
        /// </summary>
        public bool CanCreateProjectLevelBoundaryReport =>
            HasShareRights &&
            Context.Red?.SelectedLinkableDepthReport?.IsPrivate == false &&
            Context.Green?.SelectedLinkableDepthReport?.IsPrivate == false &&
            Context.Blue?.SelectedLinkableDepthReport?.IsPrivate == false;

        public bool CanOverrideProjectLevelBoundaryReport => CanCreateProjectLevelBoundaryReport;

        /// <summary>
        /// Creating new reports also requires the target report collection to be non-private,
        /// whereas overriding only needs the band checks.
        /// </summary>
        public bool CanCreateNonExistingProjectLevelBoundaryReport => CanCreateProjectLevelBoundaryReport && !IsReportPrivate;

        public string CreateProjectLevelBoundaryReportErrorMessage
        {
            // Checks run in a fixed order and the first failure wins, e.g. no share rights plus a
            // private Red report returns only the share-rights message.
            get
            {
                if (!HasShareRights)
                {
                    return "You need to have share rights to create a project level boundary report";
                }

                if (Context.Red?.SelectedLinkableDepthReport?.IsPrivate ?? false)
                {
                    return "Red report is private";
                }

                if (Context.Green?.SelectedLinkableDepthReport?.IsPrivate ?? false)
                {
                    return "Green report is private";
                }

                if (Context.Blue?.SelectedLinkableDepthReport?.IsPrivate ?? false)
                {
                    return "Blue report is private";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// False when the context or its target collection is null.
        /// </summary>
        public bool IsReportPrivate => Context?.ExternalReportCollection?.IsPrivate ?? false;

        /// <summary>
        /// Example: not busy, at least one boundary, project selected, replace selected, share
        /// rights and all three bands public gives true; switching to create-if-not-exist with a
        /// private target collection gives false.
        /// </summary>
        public bool CanCreateBoundaryReport => !IsBusy &&
            Boundaries.Any() &&
            (
                IsBoreholeReportSelected ||
                (IsProjectReportSelected && (
                    (CanOverrideProjectLevelBoundaryReport && IsReplaceReportsSelected) ||
                    (CanCreateNonExistingProjectLevelBoundaryReport && IsCreateIfNotExistSelected)
                ))
            );

        /// <summary>
        /// CanCreateBoundaryReport is raised immediately after IsBusy clears, so the button
        /// re-enables even when the action failed.
        /// </summary>
        private void OnBoreholeCreateCompleted(IEnumerable<ImportedReport> results, Exception ex)
        {
            IsBusy = false;
            RaisePropertyChanged(() => CanCreateBoundaryReport);

            if (ex != null)
            {
                Exception = ex;
                RaisePropertyChanged(() => Exception);
            }
            else
            {
                RaisePropertyChanged(() => CanCreateBoundaryReport);
                DoneCallback?.Invoke(Context);
            }
        }

        private void OnCreateCompleted(Exception ex)
        {
            IsBusy = false;
            if (ex != null)
            {
                Exception = ex;
                RaisePropertyChanged(() => Exception);
            }
            else
            {
                RaisePropertyChanged(() => CanCreateBoundaryReport);
                DoneCallback?.Invoke(Context);
            }
        }
    }
}
