/*
 * Mutable holder for the choices made in the report interval wizard, filled in step by step and
 * later passed to ActionCreator.CreateReportInterval. The methods in
 * ReportIntervalWizardContextExtension read it to decide whether each step is complete.
 */
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Lithology.Logging;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard
{
    public class ReportIntervalWizardContext
    {
        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }
        public ReportIntervalLevel? Level { get; set; }
        public IntervalConfigurationType? IntervalType { get; set; }
        /// <summary>
        /// A null interval makes AlreadyExists return true, so a static interval step stays
        /// incomplete until this is set.
        /// </summary>
        public double? Interval { get; set; }
        public ImportedReport SelectedReport { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Must be non-null once Interval has a value, because AlreadyExists searches it directly.
        /// </summary>
        public List<ReportIntervalSettingDto> ReportIntervalModels { get; set; }
        public List<GroupedReportIntervalSetting> GroupedReportIntervalSettings { get; set; }
        public GroupedReportIntervalSetting SelectedGroupedReportIntervalSettings { get; set; }
        public double? MaxInterval { get; set; }
        public List<CoreLogState> Lithologies { get; set; }
        public CoreLogState SelectedLithology { get; set; }
        public IXTADOR.Shared.Services.BoreholeMetadataService.ExternalReportCollection SelectedExternalReport { get; set; }
        /// <summary>
        /// Defaults to CreateNew, so a project-level wizard passes IsMetaDataConfigured unless this
        /// is set to None.
        /// </summary>
        public ConflictResolutionStrategy ConflictResolution { get; set; } = ConflictResolutionStrategy.CreateNew;
        public ApplyToHandling ApplyToHandling { get; set; }
        public List<ReportTypeAssociation> ApplyToSpecificReports { get; set; }
        public PrivateBoreholeHandling BoreholeHandling { get; set; }
        public List<BoreholeState> SelectedBoreholes { get; set; }
    }
}
