/*
 * Drives the second page of the boundary report wizard, which shows the boundaries prepared in the
 * shared context along with the report name and description. The page can be entered only when the
 * context targets a Boundary collection and holds a non-blank report name. On the first store
 * update it takes the context's boundary list once and derives a second list with one boundary per
 * title for display. Name and description are read straight from the context on every access.
 */
using System.Collections.Generic;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using System.Linq.Expressions;
using System;
using System.Linq;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Resampling = Mitatix.App.Common.General.DataCorrection.Resampling;
using Mitatix.App.Common.General;
using Mitatix.App.Common.General.Extensions;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;
using IXTADOR.Shared.Services.General;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.BoundaryReportCreatorWizard
{
    class BoundaryReportCreatorSettingsStepDialogViewModel : Step<AppState, BoundaryReportCreatorWizardContext>
    {
        public override string Label { get; } = "Settings";
        public override int Index { get; } = 2;
        public BoundaryReportCreatorSettingsStepDialogViewModel(IStore<AppState> store) : base(store)
        { }

        public override bool CanActivate(BoundaryReportCreatorWizardContext result)
        {
            // All three conditions must hold, for example a Boundary collection with the name
            // "Zones"; a whitespace-only name or a collection of any other type blocks the page.
            return result.ExternalReportCollection != null && result.ExternalReportCollection.ReportType == ReportType.Boundary
                && !string.IsNullOrWhiteSpace(result.ReportName);
        }

        private bool _initialized;
        private List<BoundaryDisplay> _boundaries;
        private List<BoundaryDisplay> _distinctBoundaryItems;
        /// <summary>
        /// Runs once; the boundary list is taken from the context at that moment, so later
        /// replacements of Context.Boundaries are not picked up.
        /// </summary>
        private void Initialize(AppState state)
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            Boundaries = Context.Boundaries;
            // Keeps one boundary per Title, so titles A, B, A give two items.
            DistinctBoundaryItems = Boundaries.DistinctBy(x=> x.Title).ToList();
        }

        protected override void Update(AppState state)
        {
            Initialize(state);
        }

        public List<BoundaryDisplay> Boundaries
        {
            get => _boundaries;
            set
            {
                // List equality here is by reference, so assigning the same list instance raises
                // nothing.
                if (Equals(_boundaries, value))
                {
                    return;
                }
                _boundaries = value;
                RaisePropertyChanged(PropertyNames.Boundaries);

                RaisePropertyChanged(() => Boundaries);
            }
        }

        public List<BoundaryDisplay> DistinctBoundaryItems
        {
            get => _distinctBoundaryItems;
            set
            {
                if (Equals(_distinctBoundaryItems, value))
                {
                    return;
                }
                _distinctBoundaryItems = value;
                RaisePropertyChanged(PropertyNames.DistinctBoundaryItems);

                RaisePropertyChanged(() => DistinctBoundaryItems);
            }
        }

        public string ReportName => Context.ReportName;

        public string ReportDescription => Context.ReportDescription;
    }
}
