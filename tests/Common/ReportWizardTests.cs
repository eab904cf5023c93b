using System.Collections.Generic;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.ClusterReportsCreatorWizard;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings;
using Mitatix.App.Common.Components.ReportManagement;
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
                var bundle = new MvxBundle(new Dictionary<string, string> { { "projectId", "p1" }, { "boreholeId", "bh1" } });
                var cluster = (ClusterReportCreatorWizardDialogViewModel)loader.LoadViewModel(new MvxViewModelRequest<ClusterReportCreatorWizardDialogViewModel>(bundle), null);
                var rgb = (ThreeBandReportWizardDialogViewModel)loader.LoadViewModel(new MvxViewModelRequest<ThreeBandReportWizardDialogViewModel>(bundle), null);

                cluster.OnResume();
                rgb.OnResume();

                Assert.True(Shell.PumpUntil(() => cluster.SelectedStep != null && rgb.SelectedStep != null));
                Assert.Equal(ReportType.ClusteredCoreLog, Assert.IsType<ClusterReportCreatorInformationStepViewModel>(cluster.SelectedStep).SelectedReportType.ReportType);
                Assert.Equal(ReportType.ThreeBand, Assert.IsType<ThreeBandReportInformationViewModel>(rgb.SelectedStep).SelectedReportType.ReportType);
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
                shell.AddBorehole("Site A", "BH1");
                shell.Store.State.Projects.ProjectsById["p1"].ExternalReportCollections.Add(new ExternalReportCollection
                {
                    _id = "c1", DisplayName = "Fe", ReportType = ReportType.SingleSeriesSelection, FileTypeId = "f1"
                });
                var bundle = new MvxBundle(new Dictionary<string, string> { { "projectId", "p1" }, { "boreholeId", "bh1" } });
                var manage = (ManageReportsViewModel)Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(new MvxViewModelRequest<ManageReportsViewModel>(bundle), null);

                manage.OnResume();

                Assert.False(Assert.Single(manage.Reports).IsEditable);
            }
        }
    }
}
