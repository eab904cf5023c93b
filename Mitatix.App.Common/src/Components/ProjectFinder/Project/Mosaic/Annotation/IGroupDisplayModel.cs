/*
 * Describes one annotation group in the mosaic. It has Can flags, a delete label, and commands for
 * each group action, such as edit, copy, share, export, undo and auto-merge. It also holds
 * settable adding and visibility state. The flags and commands form loose pairs, such as CanDelete
 * with DeleteCommand, but nothing in the interface ties each pair together.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Services;
using MvvmCross.Core.ViewModels;
using System.Windows.Input;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation
{
    public interface IGroupDisplayModel
    {
        bool CanAdd { get; }
        bool CanDelete { get; }
        string DeleteText { get; }
        bool CanShare { get; }
        bool CanUndo { get; }
        bool CanCreateReport { get; }
        bool CanCopy { get; }

        ICommand ChangeLayerVisibility { get; }
        ICommand ChangeVisibility { get; }
        ICommand CreateBoundaryReportCommand { get; }
        ICommand CopyCommand { get; }
        ICommand ChangeClassificationCommand { get; }
        ICommand AutoMergeCommand { get; }
        ICommand DeleteCommand { get; }
        ICommand EditCommand { get; }
        ICommand UndoCommand { get; }
        ICommand ShareCommand { get; }
        ICommand ViewDataCommand { get; }
        ICommand ExportCommand { get; }
        string Id { get; }
        bool IsAdding { get; set; }
        bool IsVisible { get; set; }
        /// <summary>
        /// This is separate from IsVisible, so a group can be visible in one sense and hidden as a
        /// layer.
        /// </summary>
        bool IsVisibleAsLayer { get; set; }
        string Name { get; }
        string ReportTypeString { get; }
    }
}
