/*
 * Shows a list of boundary items for the project and borehole currently selected in the navigation
 * state, titled from the given BoundaryViewConfig. The constructor gets a data provider from the
 * factory once. Each Update then refreshes that provider and either marks the view busy or copies
 * its boundaries into the bound list. Property setters raise change notifications only when the
 * value actually differs.
 */
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.BoundaryData;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation
{
    public class ShowBoundaryDataViewModel : MvxComponent<AppState>
    {
        private readonly BoundaryViewConfig _toShow;
        private readonly IBoundaryDataProviderFactory _providerFactory;
        private readonly IBoundaryDataProvider _provider;
        private readonly string _boreholeId;
        private readonly string _projectId;
        private string _name;
        private bool _isBusy;
        private string _error;
        private List<CrossReportDisplayItem> _boundaries;

        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                {
                    return;
                }
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public string Error
        {
            get { return _error; }
            set
            {
                if (string.Equals(_error, value, StringComparison.Ordinal))
                {
                    return;
                }
                _error = value;
                RaisePropertyChanged(() => Error);
            }
        }

        public List<CrossReportDisplayItem> Boundaries
        {
            get { return _boundaries; }
            set
            {
                // List equality here is by reference, and Update builds a new list each time, so
                // every update with data raises a notification.
                if (Equals(_boundaries, value))
                {
                    return;
                }
                _boundaries = value;
                RaisePropertyChanged(() => Boundaries);
            }
        }

        public ShowBoundaryDataViewModel(
            IStore<AppState> store,
            BoundaryViewConfig toShow) : base(store)
        {
            _toShow = toShow;
            // Resolved from the MvvmCross IoC container rather than passed in by the caller.
            _providerFactory = Mvx.Resolve<IBoundaryDataProviderFactory>();
            _projectId = store.State.NavigationState.ProjectId;
            _boreholeId = store.State.NavigationState.BoreholeId;

            // A missing project only sets Error; the provider is still requested, and Update does
            // nothing at all if the factory returns null.
            if (AppStateSelectors.GetProject(store.State, _projectId) == null)
            {
                Error = "Project not found";
            }
            _provider = _providerFactory.GetProvider(_toShow, _projectId, _boreholeId);
            Name = _toShow.Title;
        }

        protected override void Update(AppState state)
        {
            if (_provider == null)
            {
                return;
            }
            _provider.Refresh();
            // While the provider has no data, IsBusy stays true and the previous Boundaries are
            // left as they were.
            if (_provider.HasData == false)
            {
                IsBusy = true;
                return;
            }

            IsBusy = false;
            // ToList copies the provider's boundaries, so the view holds its own snapshot of them.
            Boundaries = _provider.Boundaries.ToList();
        }

        public ICommand CloseCommand
        {
            get
            {
                // A new command object is created each time the property is read.
                return new MvxCommand(
                    () => Close(this));
            }
        }
    }
}
