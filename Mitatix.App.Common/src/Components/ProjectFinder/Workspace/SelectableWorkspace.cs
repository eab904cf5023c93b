/*
 * Holds one selectable workspace entry for data binding. It is filled either from a WorkspaceDTO
 * or as a virtual entry that carries only display text. All setters are private, so ConfigureWith
 * and ConfigureVirtual are the only ways to change its state. Each setter raises a change
 * notification only when the value actually differs.
 */
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Workspace
{
    public class SelectableWorkspace : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Copies the DTO's _id, Title, IsDefault and Description and clears IsVirtual, so an entry
        /// reused after ConfigureVirtual becomes a real workspace again.
        /// </summary>
        public void ConfigureWith(WorkspaceDTO workspace)
        {
            WorkspaceId = workspace._id;
            WorkspaceTitle = workspace.Title;
            IsDefault = workspace.IsDefault;
            Description = workspace.Description;
            IsVirtual = false;
        }

        /// <summary>
        /// Builds an entry with no WorkspaceId and the given text as its title. Description is not
        /// touched, so it keeps whatever an earlier ConfigureWith set.
        /// </summary>
        public void ConfigureVirtual(string text)
        {
            WorkspaceId = null;
            WorkspaceTitle = text;
            IsDefault = false;
            IsVirtual = true;
        }

        private string _workspaceId;

        public string WorkspaceId
        {
            get { return _workspaceId; }
            private set
            {
                // Compares with ordinal string equality before storing, so reconfiguring with the
                // same id sends no notification; null equals null here.
                if (string.Equals(_workspaceId, value)) return;

                _workspaceId = value;
                RaisePropertyChanged(() => WorkspaceId);
            }
        }
        

        private string _workspaceTitle;

        public string WorkspaceTitle
        {
            get { return _workspaceTitle;}
            private set
            {
                if (string.Equals(_workspaceTitle, value)) return;

                _workspaceTitle = value;
                RaisePropertyChanged(() => WorkspaceTitle);
            }
        }

        private string _description;

        public string Description
        {
            get { return _description; }
            private set
            {
                if (string.Equals(_description, value)) return;

                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }

       

        private bool _isDefault;

        public bool IsDefault
        {
            get { return _isDefault; }
            private set
            {
                // Boolean setters skip equal values as well, so calling ConfigureVirtual twice
                // raises IsDefault and IsVirtual changes only the first time.
                if (_isDefault == value) return;

                _isDefault = value;
                RaisePropertyChanged(() => IsDefault);
            }
        }

      


        private bool _isVirtual;

        public bool IsVirtual
        {
            get { return _isVirtual; }
            private set
            {
                if (_isVirtual == value) return;

                _isVirtual = value;
                RaisePropertyChanged(() => IsVirtual);
            }
        }
        

    }
}
