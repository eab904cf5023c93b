using System.Collections.Generic;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.ClusterReportsCreatorWizard;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings;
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
                // These ids match the defaults AddBorehole uses, so both wizards find the borehole
                // just added.
                var bundle = new MvxBundle(new Dictionary<string, string> { { "projectId", "p1" }, { "boreholeId", "bh1" } });
                // The view models go through the registered loader, as the report panels load
                // them, rather than being constructed directly.
                var cluster = (ClusterReportCreatorWizardDialogViewModel)loader.LoadViewModel(new MvxViewModelRequest<ClusterReportCreatorWizardDialogViewModel>(bundle), null);
                var rgb = (ThreeBandReportWizardDialogViewModel)loader.LoadViewModel(new MvxViewModelRequest<ThreeBandReportWizardDialogViewModel>(bundle), null);

                // The information step is only expected after OnResume and may arrive later on the
                // dispatcher, hence PumpUntil.
                cluster.OnResume();
                rgb.OnResume();

                Assert.True(Shell.PumpUntil(() => cluster.SelectedStep != null && rgb.SelectedStep != null));
                // Assert.IsType both checks the step's type and casts it for the report type
                // check.
                Assert.Equal(ReportType.ClusteredCoreLog, Assert.IsType<ClusterReportCreatorInformationStepViewModel>(cluster.SelectedStep).SelectedReportType.ReportType);
                Assert.Equal(ReportType.ThreeBand, Assert.IsType<ThreeBandReportInformationViewModel>(rgb.SelectedStep).SelectedReportType.ReportType);
            }
        }
    }
}
