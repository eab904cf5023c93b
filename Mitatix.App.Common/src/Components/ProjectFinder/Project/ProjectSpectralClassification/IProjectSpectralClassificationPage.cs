/*
 * A pausable view model shown as one page of the project mineral view, with an icon, a name and
 * the tab it sits on.
 */
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification
{
    public interface IProjectSpectralClassificationPage : IMvxViewModel, IPausable
    {
        string Icon { get; }
        string Name { get; }
        ProjectMineralPageTab Tab { get; }
    }
}
