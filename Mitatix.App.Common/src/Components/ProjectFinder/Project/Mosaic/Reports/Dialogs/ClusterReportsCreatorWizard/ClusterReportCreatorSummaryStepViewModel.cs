/*
 * Summary step of the cluster report wizard, showing the report name, description and boundaries
 * that the wizard's shared context already holds. It can be entered only when the settings step's
 * check passes and the context has at least one boundary. Each time the step is resumed it
 * rebuilds a display list of boundaries with one entry per title, sorted by title. It keeps no
 * state of its own from the store, so its empty Update leaves everything to the context.
 */
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.General.Extensions;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.ClusterReportsCreatorWizard
{
    public class ClusterReportCreatorSummaryStepViewModel
        : Step<AppState, ClusterReportCreatorWizardContext>
    {
        private string _boreholeId;
        private string _projectId;

        public ClusterReportCreatorSummaryStepViewModel(IStore<AppState> store) : base(store)
        {

        }

        public override string Label => "Summary";

        /// <summary>
        /// Its position among the dialog's steps; the dialog adds information, settings and this
        /// summary in that order.
        /// </summary>
        public override int Index => 2;
        
        public void Init(string projectId, string boreholeId)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
        }

        public string ReportName => Context.ReportName;

        public string ReportDescription => Context.ReportDescription;
        
        /// <summary>
        /// Reaching the summary also requires the settings step's own check, so this step cannot be
        /// activated with settings that step would reject.
        /// </summary>
        public override bool CanActivate(ClusterReportCreatorWizardContext result)
        {
            return ClusterReportCreatorSettingsStepDialogViewModel.CanActivateStep(result)
                   && CanActivateStep(result);
        }

        public static bool CanActivateStep(ClusterReportCreatorWizardContext result)
        {
            // A null list or one with a count of 0 returns false.
            return result.Boundaries != null && result.Boundaries.Count > 0;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Rebuilt on every resume so edits made in the settings step appear. For example,
            // titles B, A, B give a list of two entries, A then B.
            UniqueBoundaries = Boundaries.DistinctBy(x => x.Title).OrderBy(x => x.Title).ToList();
            RaisePropertyChanged(() => UniqueBoundaries);
        }

        public List<BoundaryDisplay> Boundaries => Context.Boundaries;

        private List<BoundaryDisplay> _uniqueBoundaries;

        /// <summary>
        /// Derived from Boundaries on resume, so it is kept out of JSON serialization.
        /// </summary>
        [JsonIgnore]
        public List<BoundaryDisplay> UniqueBoundaries
        {
            get { return _uniqueBoundaries; }
            set
            {
                // Compares list references, so any newly built list counts as a change.
                if (Equals(_uniqueBoundaries, value)) return;
                _uniqueBoundaries = value;
                RaisePropertyChanged(() => UniqueBoundaries);
            }
        }

        protected override void Update(AppState state)
        {
        }
    }
}
