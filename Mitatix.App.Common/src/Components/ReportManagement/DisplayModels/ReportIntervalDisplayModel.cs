using System;
using System.Windows.Input;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ReportManagement.DisplayModels
{
    /// <summary>
    /// A report interval setting with a delete command and a permission check added for binding.
    /// </summary>
    public class ReportIntervalDisplayModel : ReportIntervalSettingDto
    {
        private readonly Action<ReportIntervalDisplayModel> _deleteAction;
        private readonly ProjectPermissionSet _projectPermissionSet;

        public ReportIntervalDisplayModel(Action<ReportIntervalDisplayModel> deleteCallback,
            ProjectPermissionSet projectPermissionSet)
        {
            _deleteAction = deleteCallback;
            _projectPermissionSet = projectPermissionSet;
        }

        public ICommand Delete
        {
            // Each read returns a new command. The callback gets this instance so the owner can
            // tell which row to remove. A null callback makes the command do nothing.
            get { return new MvxCommand(() => _deleteAction?.Invoke(this)); }
        }

        public bool CanDelete => CanDeleteReport(this, _projectPermissionSet);

        /// <summary>
        /// Without the manage-interval-reports permission (or before the project's permissions are
        /// known), nothing can be deleted. Otherwise
        /// deletion also needs a ProjectId, and the creation time must either be missing or zero,
        /// or lie more than 24 hours in the past in local time. Example: created 10:00 yesterday is
        /// deletable from just after 10:00 today.
        /// </summary>
        private static bool CanDeleteReport(ReportIntervalSettingDto model, ProjectPermissionSet projectPermissionSet)
        {
            if (projectPermissionSet?.CanManageIntervalReports != true)
            {
                return false;
            }

            bool isNewCore = true;
            if (model.Created != null && model.Created > 0)
            {
                // Created is treated as Unix seconds and converted to local time before 24 hours
                // are added.
                isNewCore = ((double)model.Created.Value).DateFromUnixValue().ToLocalTime() + TimeSpan.FromHours(24) < DateTime.Now;
            }

            return (model.ProjectId != null && isNewCore);
        }

        // ReSharper disable once UnusedMember.Global
        public bool HasSpecificIntervals => SpecificIntervals != null && SpecificIntervals.Count > 0;
    }
}
