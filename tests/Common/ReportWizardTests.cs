/*
 * Drives the report wizards and the report-import steps against an in-memory Shell store, and
 * against the Loopback service where a save must answer. Wizards and the manage screen are loaded
 * through IMvxViewModelLoader with a projectId/boreholeId bundle. Import steps are built directly
 * on the store and share one ImportReportContext in step order: depth, then data, then schema.
 * Results that arrive after store updates or service replies are awaited with Shell.PumpUntil.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.ClusterReportsCreatorWizard;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.Components.ReportManagement.Imports;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Xunit;

namespace Mitatix.Tests.Common
{
    public class ReportWizardTests
    {
        /// <summary>
        /// The cluster and RGB report wizards, loaded as the report panels load them, open on an
        /// information step for their own report type.
        /// </summary>
        [Fact]
        public void The_cluster_and_rgb_report_wizards_open_on_their_information_step()
        {
            using (var shell = new Shell())
            {
                shell.AddBorehole("Site A", "BH1");
                var loader = Mvx.Resolve<IMvxViewModelLoader>();
                // "p1" and "bh1" are the project and borehole that AddBorehole("Site A", "BH1")
                // gives; one bundle serves both wizards.
                var bundle = new MvxBundle(new Dictionary<string, string> { { "projectId", "p1" }, { "boreholeId", "bh1" } });
                var cluster = (ClusterReportCreatorWizardDialogViewModel)loader.LoadViewModel(new MvxViewModelRequest<ClusterReportCreatorWizardDialogViewModel>(bundle), null);
                var rgb = (ThreeBandReportWizardDialogViewModel)loader.LoadViewModel(new MvxViewModelRequest<ThreeBandReportWizardDialogViewModel>(bundle), null);

                // The selected step is not set on load; it appears only after OnResume, and
                // asynchronously, hence the pumping below.
                cluster.OnResume();
                rgb.OnResume();

                Assert.True(Shell.PumpUntil(() => cluster.SelectedStep != null && rgb.SelectedStep != null));
                Assert.Equal(ReportType.ClusteredCoreLog, Assert.IsType<ClusterReportCreatorInformationStepViewModel>(cluster.SelectedStep).SelectedReportType.ReportType);
                Assert.Equal(ReportType.ThreeBand, Assert.IsType<ThreeBandReportInformationViewModel>(rgb.SelectedStep).SelectedReportType.ReportType);
            }
        }

        /// <summary>
        /// A file with a borehole column maps its boreholes by name, and they stay mapped for the
        /// import when a later project update picks the column again.
        /// </summary>
        [Fact]
        public void Boreholes_mapped_from_the_borehole_column_stay_in_the_import_after_a_project_update()
        {
            using (var shell = new Shell())
            {
                shell.AddBorehole("Site A", "BH1");
                shell.AddBorehole("Site A", "BH2", boreholeId: "bh2");
                // Both names in the Borehole column match added boreholes, so both rows map: BH1
                // to bh1 and BH2 to bh2.
                var context = new ImportReportContext { FileData = "Borehole,Depth,Fe\nBH1,1,2\nBH2,1,3\n" };
                context.ExternalReportCollection.DisplayName = "Fe";
                context.ExternalReportCollection.ReportType = ReportType.SingleSeriesSelection;
                var step = new BoreholeSelectionViewModel(shell.Store);
                step.Init("p1", "bh1");
                step.Input(context);
                step.OnResume();
                var published = 0;
                // The counter is subscribed after OnResume, so it counts only publications from
                // here on.
                shell.Store.Subscribe(state => published++);

                foreach (var update in new[] { 2, 3 })
                {
                    // After each dispatch the loop pumps until the counter reaches that round's
                    // total (2, then 3), so every update is published before the next is
                    // dispatched.
                    shell.Store.Dispatch(new UpdatePixelSizeStarted("p1"));
                    Assert.True(Shell.PumpUntil(() => published == update));
                }

                Assert.True(step.ImportMultiBorehole);
                // Ordered by id so the check does not depend on the order in which the step mapped
                // the boreholes.
                Assert.Equal(new[] { "bh1", "bh2" }, context.Boreholes.Select(b => b.BoreholeId).OrderBy(id => id));
            }
        }

        /// <summary>
        /// The depth step given a file that does not parse as CSV says so, in place of asking for
        /// a depth column.
        /// </summary>
        [Fact]
        public void The_depth_step_shows_why_a_file_does_not_parse()
        {
            using (var shell = new Shell())
            {
                // The header names two columns but the row has one field, so parsing fails before
                // any depth column can be offered.
                var context = new ImportReportContext { FileData = "Depth,Fe\n1\n" };
                var step = new DepthColumnSelectionViewModel(shell.Store);

                step.Input(context);

                Assert.StartsWith("Error parsing CSV file: ", Assert.Single(step.Errors));
                Assert.True(step.ShowErrors);
            }
        }

        /// <summary>
        /// The depth step of a core log import keeps the from/to layout, the only one a core log
        /// offers, although the file has a column named Depth.
        /// </summary>
        [Fact]
        public void The_depth_step_of_a_core_log_takes_from_to_depths_for_a_file_with_a_depth_column()
        {
            using (var shell = new Shell())
            {
                var context = new ImportReportContext { FileData = "Depth,Name\n1,Granite\n2,Basalt\n" };
                context.ExternalReportCollection.ReportType = ReportType.CoreLog;
                var step = new DepthColumnSelectionViewModel(shell.Store);

                step.Input(context);

                // A core log offers no single-depth layout, so the context takes the two-column
                // from/to layout despite the Depth header.
                Assert.False(step.CanSelectSingle);
                Assert.Equal((false, true), (context.UseSingleDepthColumn, context.UseTwoDepthColumn));
            }
        }

        /// <summary>
        /// A core log import whose annotations the service refuses to save reports the failure
        /// once the save has answered, in place of reporting the import done.
        /// </summary>
        [Fact]
        public void A_core_log_import_whose_annotations_are_not_saved_reports_the_failure()
        {
            using (var service = new Loopback())
            using (var shell = new Shell())
            {
                // Registered so that the annotation calls of the import reach the loopback replies
                // below.
                Shell.Register<IBoreholeMetadataService>(new Service(service.Client()));
                shell.AddBorehole("Site A", "BH1");
                shell.Store.State.Projects.ProjectsById["p1"].PermissionSet = new ProjectPermissionSet { CanAnnotate = true };
                shell.Store.State.AnnotationState.ProjectAnnotationStates["p1"] = new ProjectAnnotationState { LastUpdated = DateTime.Now };
                // Creating the project's group succeeds and returns group g1 with a Granite/GR
                // definition, and deleting the borehole's g1 succeeds. Only posting the borehole's
                // groups is refused with 400, so that is the one failure under test.
                service.Reply("POST /boreholemetadata/v1/annotation/project/p1/annotationgroups", 200,
                    "{\"_id\":\"g1\",\"projectId\":\"p1\",\"name\":\"Logs\",\"annotationDefinitions\":[{\"_id\":\"d1\",\"name\":\"Granite\",\"shortCode\":\"GR\"}]}");
                service.Reply("DELETE /boreholemetadata/v1/annotation/project/p1/borehole/bh1/annotationgroups/g1", 200);
                service.Reply("POST /boreholemetadata/v1/annotation/project/p1/borehole/bh1/annotationgroups", 400, "\"refused\"");
                var context = new ImportReportContext { FileData = "From,To,Name,Code\n0,1,Granite,GR\n" };
                context.ExternalReportCollection.DisplayName = "Logs";
                context.ExternalReportCollection.ReportType = ReportType.CoreLog;
                // The depth step runs first because it sets the context's depth layout, which the
                // data and schema steps read.
                new DepthColumnSelectionViewModel(shell.Store).Input(context);
                var data = new CoreLogDataSelectionViewModel(shell.Store);
                data.Input(context);
                // Item2 of a possible column is its header name, so the name and short-code
                // columns are chosen by header.
                data.NameColumn = data.PossibleColumns.Single(c => c.Column.Item2 == "Name");
                data.ShortCodeColumn = data.PossibleColumns.Single(c => c.Column.Item2 == "Code");
                var schema = new CoreLogSchemaViewModel(shell.Store);
                schema.Init("p1", "bh1");
                schema.Input(context);
                schema.OnResume();
                // The schema's rock types are filled only after a store update reaches it, so the
                // pump waits for CsvRockTypes.
                shell.Store.Dispatch(new UpdatePixelSizeStarted("p1"));
                Assert.True(Shell.PumpUntil(() => schema.CsvRockTypes != null));
                var done = new List<bool>();

                // Import collects each result handed to its callback and then stops at a
                // confirmation that the test accepts through ConfirmImportCommand.
                schema.Import(done.Add);
                Assert.True(Shell.PumpUntil(() => schema.PendingImportResult?.ShowConfirm == true));
                schema.ConfirmImportCommand.Execute(null);

                Assert.True(Shell.PumpUntil(() => done.Count > 0));
                // Exactly one result, false: the refused save is reported once, not as a finished
                // import.
                Assert.Equal(new[] { false }, done);
                Assert.StartsWith("An error occurred: ", schema.PendingImportResult.Status);
                // Proves the refused POST was really sent, so the failure comes from the service's
                // answer.
                Assert.Contains(service.Paths, p => p == "POST /boreholemetadata/v1/annotation/project/p1/borehole/bh1/annotationgroups");
            }
        }

        /// <summary>
        /// The manage-reports screen lists a project's shared reports while the project's
        /// permissions are not known yet, as reports the user may not share.
        /// </summary>
        [Fact]
        public void Manage_reports_lists_the_projects_reports_before_its_permissions_are_known()
        {
            using (var shell = new Shell())
            {
                var intervals = shell.AddBorehole("Site A", "BH1").ReportIntervalState.ReportIntervalSettings;
                // The project's interval settings are loaded by hand, as Start then Success with
                // one interval, without a service call.
                intervals.Start();
                intervals.Success(new List<ReportIntervalSettingDto> { new ReportIntervalSettingDto { Name = "1 m", ProjectId = "p1" } });
                // No PermissionSet is set on the project, so its permissions stay unknown while
                // the shared collection is listed.
                shell.Store.State.Projects.ProjectsById["p1"].ExternalReportCollections.Add(new ExternalReportCollection
                {
                    _id = "c1", DisplayName = "Fe", ReportType = ReportType.SingleSeriesSelection, FileTypeId = "f1"
                });
                var bundle = new MvxBundle(new Dictionary<string, string> { { "projectId", "p1" }, { "boreholeId", "bh1" } });
                var manage = (ManageReportsViewModel)Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(new MvxViewModelRequest<ManageReportsViewModel>(bundle), null);

                manage.OnResume();

                // While permissions are unknown, the report cannot be edited and the interval
                // cannot be deleted.
                Assert.False(Assert.Single(manage.Reports).IsEditable);
                Assert.False(Assert.Single(manage.ReportIntervals).CanDelete);
            }
        }
    }
}
