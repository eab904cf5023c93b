using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.PublicAccess;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.ApplicationLauncher;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Platform;

namespace Mitatix.App
{
    /// <summary>
    /// Acts on the link the program was launched with (its command-line argument), in the form the
    /// program's shared links take: [scheme://host]/projectId/P[/boreholeId/B[/boxId/X]][?user=U].
    /// A public user U is signed in on the login screen; project P is opened from the project
    /// finder once it is listed, then borehole B from the borehole finder once it has products.
    /// Each step is taken once, and the last one closes the "Opening link" dialog (a borehole not in
    /// the project is told on it instead); without a link nothing happens.
    /// </summary>
    public class ApplicationLaunchService : IApplicationLaunchService
    {
        private readonly IDispatcher _dispatcher;
        private string _user;
        private string _projectId;
        private string _boreholeId;
        private bool _projectOpened;
        private OkayDialogViewModel _dialog;

        public ApplicationLaunchService(string launchUrl, IDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            if (string.IsNullOrWhiteSpace(launchUrl))
            {
                return;
            }

            var withoutScheme = launchUrl.Contains("://") ? launchUrl.Substring(launchUrl.IndexOf("://", StringComparison.Ordinal) + 3) : launchUrl;
            var parts = withoutScheme.Split(new[] { '?' }, 2);
            var segments = parts[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var path = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i + 1 < segments.Length; i++)
            {
                path[segments[i]] = Uri.UnescapeDataString(segments[i + 1]);
            }
            path.TryGetValue("projectId", out _projectId);
            path.TryGetValue("boreholeId", out _boreholeId);

            var query = parts.Length > 1 ? parts[1] : "";
            _user = query.Split('&')
                .Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2 && p[0].Equals("user", StringComparison.OrdinalIgnoreCase))
                .Select(p => Uri.UnescapeDataString(p[1]))
                .FirstOrDefault();
        }

        /// <summary>While a project from the link is still to be opened, says so once, until the link is opened.</summary>
        public void ShowNavigatingDialog(IShowDialogHandler dialogHandler)
        {
            if (_projectId == null || _projectOpened || _dialog != null)
            {
                return;
            }
            var dialog = _dialog = Mvx.IocConstruct<OkayDialogViewModel>();
            dialog.Title = "Opening link";
            dialog.Message = _boreholeId == null ? $"Opening project {_projectId}." : $"Opening borehole {_boreholeId} of project {_projectId}.";
            dialog.ShowSpinner = true;
            dialogHandler.ShowDialog(dialog);
        }

        public void LoginAsPublicUser(IPublicUserLoginHandler loginHandler)
        {
            var publicUser = PublicUser.AllPublicUsers.FirstOrDefault(u => string.Equals(u.LaunchArgument, _user, StringComparison.OrdinalIgnoreCase));
            if (publicUser == null)
            {
                return;
            }
            _user = null;
            loginHandler.SelectedPublicProject = publicUser;
        }

        public void NavigateToProject(ILaunchNavigateToProjectHandler handler)
        {
            var project = handler.Projects?.FirstOrDefault(p => p.Project?._id == _projectId);
            if (_projectId == null || _projectOpened || project == null)
            {
                return;
            }
            _projectOpened = true;
            _dispatcher.Dispatch(ActionsCreator.SelectProject(project.Project._id, project.Project.ClientId));
            if (_boreholeId == null)
            {
                _dialog?.Dismiss();
            }
        }

        public void NavigateToBorehole(ILaunchNavigateToBoreholeHandler handler)
        {
            var borehole = handler.Boreholes?.FirstOrDefault(b => b.Borehole?._id == _boreholeId && b.HasProducts);
            // Called once the project's boreholes are listed: when none has the id, the dialog says so and waits for Okay.
            if (_boreholeId != null && handler.ProjectId == _projectId && handler.Boreholes?.Any(b => b.Borehole?._id == _boreholeId) == false && _dialog != null)
            {
                _dialog.Message = $"Borehole {_boreholeId} was not found in project {_projectId}.";
                _dialog.ShowSpinner = false;
                _dialog.RaiseAllPropertiesChanged();
                _boreholeId = null;
            }
            if (_boreholeId == null || handler.ProjectId != _projectId || borehole == null)
            {
                return;
            }
            _boreholeId = null;
            _dispatcher.Dispatch(ActionsCreator.SelectBorehole(handler.ProjectId, borehole.Borehole._id));
            _dialog?.Dismiss();
        }
    }
}
