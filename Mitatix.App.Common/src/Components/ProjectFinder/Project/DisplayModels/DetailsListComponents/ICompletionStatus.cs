/*
 * Exposes whether a details list component is complete. It inherits INotifyPropertyChanged, so
 * bound views can be told when that flag changes.
 */
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using System.ComponentModel;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.DetailsListComponents
{
    public interface ICompletionStatus : INotifyPropertyChanged
    {
        bool IsComplete { get; }
    }
}
