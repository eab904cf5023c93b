/*
 * Drives the dialog where a user picks a borehole filter, views the filtered boreholes and chooses
 * one to open. Start builds the two filters over the shared borehole list and selects the first.
 * Every change of SelectedFilter reloads that filter through LoadFilter, which sets the Loader's
 * busy flag for the duration of the load. Choosing a borehole through SelectedItem dispatches a
 * selection message and closes the dialog; cancelling closes it without dispatching.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels;
using Mitatix.App.Common.ViewModels;
using IXTADOR.Shared.Services.Locks;
using MvvmCross.Core.ViewModels;
using Mitatix.App.Common.Redux;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic
{
    public class BoreholeFinderFilterDialogViewModel : MvxViewModel
    {

        /// <summary>
        /// Sends Redux messages to the store; it is supplied by whoever creates the dialog and is
        /// used only when a borehole is chosen.
        /// </summary>
        private Action<Message> Dispatch;
        private string _projectId;
        private ObservableCollection<BoreholeDisplayModel> _boreholes;
        private ILockRetriever _lockRetriever;

        public ObservableCollection<BoreholeFilter> Filters { get; } =
            new ObservableCollection<BoreholeFilter>();

        public BoreholeFinderFilterDialogViewModel(string projectId, Action<Message> dispatch,
            ObservableCollection<BoreholeDisplayModel> boreholes, List<Column> columns, bool showStats, bool projectStatisticsEnabled,
            ILockRetriever lockRetriever)
        {
            Dispatch = dispatch;
            _projectId = projectId;
            _boreholes = boreholes;
            Columns = columns;
            ShowStats = showStats;
            ProjectStatisticsEnabled = projectStatisticsEnabled;
            _lockRetriever = lockRetriever;
        }

        private LoaderViewModel _loader;

        public LoaderViewModel Loader
        {
            get { return _loader; }
            private set
            {
                if (Equals(_loader, value))
                {
                    return;
                }

                _loader = value;
                RaisePropertyChanged(() => Loader);
            }
        }

        public override void Start()
        {
            base.Start();

            // The Loader must exist before SelectedFilter is set below, because that setter calls
            // LoadFilter, which writes Loader.IsLoading.
            Loader = new LoaderViewModel(LoadFilter);

            Filters.Clear();
            Filters.Add(new AllBoreholeFilter(_boreholes));
            Filters.Add(new SpectralClassificationBoreholeFilter(_boreholes, _projectId, _lockRetriever));

            // Assigning the filter triggers the first load. Filters always holds two entries at
            // this point, so First cannot throw.
            SelectedFilter = Filters.First();
        }

        /// <summary>
        /// Declared async void so that the setter and the Loader can call it without awaiting; its
        /// exceptions are caught inside. It does nothing when no filter is selected.
        /// </summary>
        public async void LoadFilter()
        {
            if (SelectedFilter != null)
            {
                Loader.IsLoading = true;
                try
                {
                    await SelectedFilter.Load(CancellationToken.None);
                }
                catch (Exception)
                {
                    // The filter keeps whatever it had loaded when the load failed.
                }
                finally
                {
                    // Raised even after a failed load so that the view re-reads Boreholes.
                    RaisePropertyChanged(() => Boreholes);
                    Loader.IsLoading = false;
                }
            }
        }

        private BoreholeFilter _selectedFilter;

        public BoreholeFilter SelectedFilter
        {
            get { return _selectedFilter; }
            set
            {
                if (Equals(_selectedFilter, value))
                {
                    return;
                }

                _selectedFilter = value;
                // Boreholes is computed from SelectedFilter, so its change is announced here. The
                // list may still hold that filter's previous results until LoadFilter clears and
                // refills it.
                RaisePropertyChanged(() => Boreholes);

                RaisePropertyChanged(() => SelectedFilter);
                RaisePropertyChanged(() => SelectedFilter);
                LoadFilter();
            }
        }

        /// <summary>
        /// Null until Start selects a filter.
        /// </summary>
        public ObservableCollection<BoreholeDisplayModel> Boreholes => SelectedFilter?.Boreholes;

        public List<Column> Columns { get; }

        public bool ShowStats { get; }

        private bool _projectStatisticsEnabled;

        public bool ProjectStatisticsEnabled
        {
            get { return _projectStatisticsEnabled; }
            private set
            {
                if (_projectStatisticsEnabled == value) return;

                _projectStatisticsEnabled = value;
                RaisePropertyChanged(() => ProjectStatisticsEnabled);
            }
        }

        public ICommand CancelCommand => new MvxCommand(CancelHandler);

        /// <summary>
        /// The getter always returns null, so the view never shows a held selection and every pick
        /// counts as a change. Setting null returns early. Picking a borehole without products only
        /// raises the change notice.
        /// </summary>
        public BoreholeDisplayModel SelectedItem
        {
            get { return null; }
            set
            {
                if (Equals(SelectedItem, value))
                {
                    return;
                }

                if (value != null && value.HasProducts)
                {
                    SelectBorehole(_projectId, value.Borehole._id);
                }

                RaisePropertyChanged(() => SelectedItem);
            }
        }

        private void SelectBorehole(string projectId, string boreholeId)
        {
            // Uses SelectBorehole from the ActionsCreator in the Components namespace, not the
            // Mosaic one. The message is dispatched before the dialog closes.
            Dispatch(Mitatix.App.Common.Components.ActionsCreator.SelectBorehole(projectId, boreholeId));

            Close(this);
        }


        public void CancelHandler()
        {
            Close(this);
        }
    }
}
