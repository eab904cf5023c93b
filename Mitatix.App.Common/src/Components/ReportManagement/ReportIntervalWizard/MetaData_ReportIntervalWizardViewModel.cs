/*
 * Wizard step where the user picks which system reports and which boreholes an interval setting
 * applies to, and whether existing intervals are kept or overridden. Update rebuilds the system
 * report list when the borehole's report change date moves, and rebuilds the borehole list when
 * the project's last-updated value moves. Paired boolean properties act as radio buttons over
 * single enum values in the shared wizard Context. BeforeNavigateAway turns the on-screen
 * selections into Context.ApplyToSpecificReports and Context.SelectedBoreholes, where null stands
 * for all. Init must supply the project and borehole ids before Update runs, because Update looks
 * both up by those ids.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard
{
    public class MetaData_ReportIntervalWizardViewModel : Step<AppState, ReportIntervalWizardContext>
    {
        /// <summary>
        /// Report groups with this sensor type are left out of the selectable system reports.
        /// </summary>
        private const int ConfigurableSensorType = 11;

        private string _projectId;
        private string _boreholeId;

        /// <summary>
        /// Besides the base checks, the step opens only once the context says the interval itself
        /// is configured.
        /// </summary>
        public override bool CanActivate(ReportIntervalWizardContext result)
        {
            // All necessary preconditions to allow configuring the interval should be fulfilled here
            return base.CanActivate(result) && result.IsIntervalConfigured();
        }
        
        public override string Label { get; } = "Configure";

        /// <summary>
        /// Comes directly before the summary step, whose Index is 4.
        /// </summary>
        public override int Index { get; } = 3;
        public ObservableCollection<SystemReportSelection> SystemReports { get; } = 
            new ObservableCollection<SystemReportSelection>();
        
        public ObservableCollection<BoreholeSelectorItem> Boreholes { get; } = 
            new ObservableCollection<BoreholeSelectorItem>();

        public MetaData_ReportIntervalWizardViewModel(IStore<AppState> store) : base(store)
        {
        }

        /// <summary>
        /// Only stores the ids. The lookups happen later in Update.
        /// </summary>
        public void Init(string projectId, string boreholeId)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
        }

        /// <summary>
        /// The borehole list depends on Context.SelectedExternalReport, but it is rebuilt only when
        /// the project change is detected, not when that context value changes.
        /// </summary>
        protected override void Update(AppState state)
        {
            var project = state.GetProject(_projectId);
            var borehole = state.GetBorehole(_projectId, _boreholeId);
            
            if (DidChange(borehole.Reports.ChangedDate, "borehole.Reports.ChangedDate"))
            {
               HandleSystemReportsChange(borehole); 
            }
            
            if (DidChange(project.LastUpdated, "state.Projects.ChangedDate"))
            {
                HandleProjectChanged(project);
            }
        }

        /// <summary>
        /// Writes the selections into the context as the user leaves the step. Enum values other
        /// than the listed cases leave the matching context field untouched.
        /// </summary>
        public override void BeforeNavigateAway()
        {
            base.BeforeNavigateAway();
            switch (Context.ApplyToHandling)
            {
                case ApplyToHandling.AllSystemReports:
                    ApplyToAllSystemReportsSelection();
                    break;
                case ApplyToHandling.SpecificSystemReports:
                    ApplyToSpecificSystemReportsSelection();
                    break;
            }

            switch (Context.BoreholeHandling)
            {
                case PrivateBoreholeHandling.AllBoreholes:
                    BoreholeHandlingAllBoreholes();
                    break;
                case PrivateBoreholeHandling.SpecificBoreholes:
                    BoreholeHandlingSpecificBoreholes();
                    break;
            }
        }

        private void BoreholeHandlingAllBoreholes()
        {
            // Null means every borehole. The summary step shows this value as its borehole list.
            Context.SelectedBoreholes = null;
        }

        private void BoreholeHandlingSpecificBoreholes()
        {
            var selectedBoreholeIds = new List<BoreholeState>();
            // Reads each item's own IsSelected flag, not the SelectedBoreholes collection. Only
            // enabled items can have become selected.
            Boreholes.Where(b => b.IsSelected).ForEach(b => selectedBoreholeIds.Add(b.Borehole));
           
            Context.SelectedBoreholes = selectedBoreholeIds;
        }

        /// <summary>
        /// Rebuilds both borehole collections from scratch. If no external report is chosen, both
        /// stay empty. A borehole is enabled and preselected only when one of its imported reports
        /// has a Name equal to the external report's DisplayName. For example, if report "X" is
        /// imported on 2 of 5 boreholes, this gives 5 items, 2 of them enabled and selected.
        /// </summary>
        public void HandleProjectChanged(ProjectState project)
        {
            Boreholes.Clear();
            SelectedBoreholes.Clear();

            if (Context.SelectedExternalReport == null)
            {
                return;
            }
            
            project.Boreholes.Values.ForEach(borehole =>
            {
                var isExistingReport = borehole.Reports.ImportedReports.FirstOrDefault(ir => ir.Name == Context.SelectedExternalReport.DisplayName) != null;
               
                // IsEnabled comes before IsSelected here, because the IsSelected setter ignores
                // the value unless the item is already enabled.
                var newBoreholeSelectorItem = new BoreholeSelectorItem 
                {
                    Borehole = borehole, 
                    IsEnabled = isExistingReport, 
                    IsSelected = isExistingReport
                };
                
                Boreholes.Add(newBoreholeSelectorItem);
                
                if (isExistingReport)
                {
                    // Mirrors the initial selection for binding. Later checks and unchecks are
                    // read from the items themselves when navigating away.
                    SelectedBoreholes.Add(newBoreholeSelectorItem);   
                }
            });
        }
        
        /// <summary>
        /// Produces one association per distinct file type id of each selected report. For example,
        /// a selected report "A" with file types 1 and 2 yields two entries, both named "A".
        /// </summary>
        private void ApplyToSpecificSystemReportsSelection()
        {
            var applyToSpecificReports = new List<ReportTypeAssociation>();
            SystemReports.Where(r => r.IsSelected).ForEach(r =>
            {
                var reportName = r.ReportName;
                r.ReportFileTypeIds.ForEach(fileTypeId => applyToSpecificReports.Add(new ReportTypeAssociation
                {
                    ReportFileTypeId = fileTypeId, 
                    ReportName = reportName
                }));
            });
            
            Context.ApplyToSpecificReports =  applyToSpecificReports;
        }
        
        private void ApplyToAllSystemReportsSelection()
        {
             // Null means the setting applies to all system reports.
             Context.ApplyToSpecificReports = null;
        }

        /// <summary>
        /// Creates one selection entry per report, gathering the qualifying file groups from all of
        /// that report's intervals.
        /// </summary>
        private void HandleSystemReportsChange(BoreholeState borehole)
        {
            SystemReports.Clear();
            
            borehole.Reports.Categories.ForEach(category =>
            {
                category.Reports.ForEach(report =>
                {
                    // Every entry starts selected and is also added to SelectedSystemReports, so
                    // by default all listed reports are chosen.
                    var systemReport = new SystemReportSelection { IsSelected = true };
                    report.Intervals.ForEach(interval =>
                    {
                        interval.ReportFileGroups.ForEach(group =>
                        {  
                            //The current export service does not support the retrieval of all borehole types (Lithology, Captured imports etc)...
                            if (group.SensorType != ConfigurableSensorType)
                            {   
                                //..thus we only support the following types for now.
                                if (group.ReportType == ReportType.Custom || group.ReportType == ReportType.Standard)
                                {
                                    systemReport.Reports.Add(group);   
                                }
                            }
                        });
                    });
                    // Reports left with no qualifying groups are not listed. This keeps a first
                    // group available for ReportName and ReportType on every listed entry.
                    if (systemReport.Reports.Count > 0)
                    {
                        SystemReports.Add(systemReport);
                        SelectedSystemReports.Add(systemReport);
                    }
                });
            });     
        }

        /// <summary>
        /// True only at project level with an external report that is not private. A missing
        /// external report gives false.
        /// </summary>
        public bool IsPublicAndProjectLevel => Context.Level == ReportIntervalLevel.Project && Context.SelectedExternalReport?.IsPrivate == false;
        
        /// <summary>
        /// This property and ApplyToSpecificSystemReports are two views of one value,
        /// Context.ApplyToHandling. Setting either to false selects the other handling, and both
        /// are re-announced so bound controls stay in step.
        /// </summary>
        public bool ApplyToAllSystemReports
        {
            get => Context.ApplyToHandling == ApplyToHandling.AllSystemReports;

            set
            {
                if (ApplyToAllSystemReports == value)
                {
                    return;
                }

                Context.ApplyToHandling = value ? ApplyToHandling.AllSystemReports : ApplyToHandling.SpecificSystemReports;
                
                RaisePropertyChanged(() => ApplyToAllSystemReports);
                RaisePropertyChanged(() => ApplyToSpecificSystemReports);
                RaisePropertyChanged(() => ApplyToAllSystemReports);
            }
        }

        public bool ApplyToSpecificSystemReports
        {
            get => Context.ApplyToHandling == ApplyToHandling.SpecificSystemReports;

            set
            {
                if (ApplyToSpecificSystemReports == value)
                {
                    return;
                }
                
                Context.ApplyToHandling = value ?  ApplyToHandling.SpecificSystemReports : ApplyToHandling.AllSystemReports;
             
                RaisePropertyChanged(() => ApplyToSpecificSystemReports);
                RaisePropertyChanged(() => ApplyToAllSystemReports);
                RaisePropertyChanged(() => ApplyToSpecificSystemReports);
            }
        }
        
        /// <summary>
        /// Filled by HandleSystemReportsChange through the existing instance. The setter only swaps
        /// in a different collection instance.
        /// </summary>
        private ObservableCollection<SystemReportSelection> selectedSystemReports = new ObservableCollection<SystemReportSelection>();
        
        public ObservableCollection<SystemReportSelection> SelectedSystemReports
        {
            get => selectedSystemReports;
            set
            {
                if (Equals(selectedSystemReports, value))
                {
                    return;
                }
             
                selectedSystemReports = value;
                
                RaisePropertyChanged(() => SelectedSystemReports);
            }
        }
     
        /// <summary>
        /// Setting this to false changes nothing in the context. The choice moves only when
        /// KeepExistingIntervals is set to true, which gives radio-button behaviour over
        /// Context.ConflictResolution.
        /// </summary>
        public bool OverrideExistingIntervals
        {
            get => Context.ConflictResolution == ConflictResolutionStrategy.OverrideExisting;

            set
            {
                if (OverrideExistingIntervals == value)
                {
                    return;
                }
                
                if (value)
                {
                    Context.ConflictResolution = ConflictResolutionStrategy.OverrideExisting;
                }
                
                RaisePropertyChanged(() => KeepExistingIntervals);
                RaisePropertyChanged(() => OverrideExistingIntervals);
            }
        }

        public bool KeepExistingIntervals
        {
            get => Context.ConflictResolution == ConflictResolutionStrategy.KeepExisting;

            set
            {
                if (KeepExistingIntervals == value)
                {
                    return;
                }
                
                if (value)
                {
                    Context.ConflictResolution = ConflictResolutionStrategy.KeepExisting;
                }
                
                RaisePropertyChanged(() => OverrideExistingIntervals);
                RaisePropertyChanged(() => KeepExistingIntervals);
            }
        }
        
        /// <summary>
        /// True only at project level with a private external report. A missing external report
        /// gives false, as it does for IsPublicAndProjectLevel.
        /// </summary>
        public bool IsPrivateProject => Context.Level == ReportIntervalLevel.Project && Context.SelectedExternalReport?.IsPrivate == true;
        
        /// <summary>
        /// Same pairing as the system report properties, here over Context.BoreholeHandling: false
        /// on one side means the other handling.
        /// </summary>
        public bool ApplyToAllBoreholes
        {
            get => Context.BoreholeHandling == PrivateBoreholeHandling.AllBoreholes;

            set
            {
                if (ApplyToAllBoreholes == value)
                {
                    return;
                }

                Context.BoreholeHandling = value ? PrivateBoreholeHandling.AllBoreholes : PrivateBoreholeHandling.SpecificBoreholes;
                
                RaisePropertyChanged(() => ApplyToAllBoreholes);
                RaisePropertyChanged(() => ApplyToSpecificBoreholes);
                RaisePropertyChanged(() => ApplyToAllBoreholes);
            }
        }

        public bool ApplyToSpecificBoreholes
        {
            get => Context.BoreholeHandling == PrivateBoreholeHandling.SpecificBoreholes;

            set
            {
                if (ApplyToSpecificBoreholes == value)
                {
                    return;
                }
                
                Context.BoreholeHandling = value ?  PrivateBoreholeHandling.SpecificBoreholes : PrivateBoreholeHandling.AllBoreholes;
             
                RaisePropertyChanged(() => ApplyToAllBoreholes);
                RaisePropertyChanged(() => ApplyToSpecificBoreholes);
                RaisePropertyChanged(() => ApplyToSpecificBoreholes);
            }
        }
        
        /// <summary>
        /// Cleared and refilled by HandleProjectChanged with the items that start out selected.
        /// </summary>
        private ObservableCollection<BoreholeSelectorItem> selectedBoreholes = new ObservableCollection<BoreholeSelectorItem>();
        
        public ObservableCollection<BoreholeSelectorItem> SelectedBoreholes
        {
            get => selectedBoreholes;
            set
            {
                if (Equals(selectedBoreholes, value))
                {
                    return;
                }
             
                selectedBoreholes = value;
                
                RaisePropertyChanged(() => SelectedBoreholes);
            }
        }
    }
}
