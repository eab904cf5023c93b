using System.Collections.Generic;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard;
using Mitatix.App.Common.UserControls;
using Xunit;

namespace Mitatix.Tests.ProjectFinder
{
    /// <summary>The report-interval wizard's interval step, chained to the metadata step as the wizard chains them.</summary>
    public class ReportIntervalWizardTests
    {
        /// <summary>
        /// A typed static interval goes into the wizard's context: one that another setting already
        /// has is an error that keeps the user on the step, a new one lets them on.
        /// </summary>
        [Theory]
        [InlineData(ReportIntervalLevel.Borehole)]
        [InlineData(ReportIntervalLevel.Project)]
        public void ATypedStaticIntervalLetsTheUserOnUnlessItExists(ReportIntervalLevel level)
        {
            var store = new AppStore(null).Store;
            var context = new ReportIntervalWizardContext
            {
                Level = level, ProjectId = "P1", BoreholeId = "B1", Name = "Every metre",
                ReportIntervalModels = new List<ReportIntervalSettingDto> { new ReportIntervalSettingDto { Interval = 1 } }
            };
            Step<AppState, ReportIntervalWizardContext> step = level == ReportIntervalLevel.Borehole
                ? (Step<AppState, ReportIntervalWizardContext>)new BoreholeIntervalConfiguration_ReportIntervalWizardViewModel(store)
                : new ProjectIntervalConfiguration_ReportIntervalWizardViewModel(store);
            step.SetNextStep(new MetaData_ReportIntervalWizardViewModel(store));
            step.Input(context);
            dynamic typed = step;
            typed.IsStaticInterval = true;
            var moved = 0;

            typed.Interval = 1.0;
            Assert.True(typed.HasErrors);
            step.HandleNext(() => moved++);
            typed.Interval = 2.5;
            Assert.False(typed.HasErrors);
            step.HandleNext(() => moved++);

            Assert.Equal(1, moved);
            Assert.Equal(2.5, context.Interval);
        }
    }
}
