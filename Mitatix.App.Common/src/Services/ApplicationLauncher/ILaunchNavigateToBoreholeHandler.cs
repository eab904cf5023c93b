/*
 * Launch handler for a borehole that can show dialogs and belongs to a project. Its boreholes are
 * an ObservableCollection, so changes to the list raise collection notifications.
 */
using System.Collections.ObjectModel;
using Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.Services.ApplicationLauncher
{
    public interface ILaunchNavigateToBoreholeHandler : IShowDialogHandler, IProjectSpecific
    {
        ObservableCollection<BoreholeDisplayModel> Boreholes { get; }
    }
}
