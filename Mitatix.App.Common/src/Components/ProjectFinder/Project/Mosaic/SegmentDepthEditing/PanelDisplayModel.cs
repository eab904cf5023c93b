/*
 * Wraps one side panel view model with its title and expanded flag for binding. Toggle requests go
 * back to the owning ModifySegmentsViewModel through Delegate, which flips the flag and recomputes
 * the owner's size.
 */
using MvvmCross.Core.ViewModels;

// ReSharper disable ExplicitCallerInfoArgument

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class PanelDisplayModel : MvxNotifyPropertyChanged
    {
        private ModifySegmentsViewModel _delegate;
        private bool _isExpaned;
        private string _title;
        private object _viewModel;

        public PanelDisplayModel()
        {
            // Every panel starts expanded.
            IsExpanded = true;
        }

        /// <summary>
        /// Must be set before ToggleVisibility executes, because the command dereferences it.
        /// </summary>
        public ModifySegmentsViewModel Delegate
        {
            get { return _delegate; }
            set
            {
                if (Equals(_delegate, value))
                    return;

                _delegate = value;
                // The command's closure reads Delegate, so bindings are told to fetch the command
                // again when the owner changes.
                RaisePropertyChanged(() => ToggleVisibility);
                RaisePropertyChanged(() => Delegate);
            }
        }
        public bool IsExpanded
        {
            get { return _isExpaned; }
            set
            {
                if (_isExpaned == value)
                    return;
                
                _isExpaned = value;
                RaisePropertyChanged(() => IsExpanded);
                RaisePropertyChanged(() => IsExpanded);
            }
        }
        public string Title
        {
            get { return _title; }
            set
            {
                // The comparison is ordinal, and setting null when the title is already null
                // raises nothing.
                if (string.Equals(_title, value))
                    return;

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        /// <summary>
        /// Each read builds a new command. It passes this entry to the owner, which flips
        /// IsExpanded and dispatches the change.
        /// </summary>
        public MvxCommand ToggleVisibility => new MvxCommand(() => Delegate.ToggleVisibility(this));
        public object ViewModel
        {
            get { return _viewModel; }
            set
            {
                if (Equals(_viewModel, value))
                    return;

                _viewModel = value;
                RaisePropertyChanged(() => ViewModel);
            }
        }
    }
}
