/*
 * Runs a dialog that lists, for each borehole, which spectral classification products exist, lets
 * the user change each borehole's completion flag, and then starts product generation for the
 * project. Start must run first, because it creates the Loader around LoadProductDetail and the
 * Saver around SaveAndStartProductGeneration, and every handler relies on them. Update triggers
 * the first load once the borehole's lock is not busy. The load then fetches product status and
 * lock data and builds one display model per borehole. Generating pushes changed completion flags
 * into the borehole locks, starts generation and shows a popup. Closing that popup closes the
 * dialog and dispatches a lock fetch for each borehole that began generating.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification;
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification
{
    public class ClassificationProductGenerationDialogViewModel : MvxViewModel
    {
        private ILockRetriever _lockRetriever;
        private readonly IClassificationProductModel _classificationProductModel;


        private ProjectState _projectState;

        private List<BoreholeState> _boreholeStates;
        private readonly string _boreholeId;
        private BoreholeProductDisplayModel _header;
        private bool _showGenerateProductsStarted;

        /// <summary>
        /// Starts empty, so closing the popup before any generation result arrives dispatches no
        /// lock fetches.
        /// </summary>
        private IEnumerable<string> _generatingBoreholes = Enumerable.Empty<string>();

        public ClassificationProductGenerationDialogViewModel(
            Action<Message> dispatch, 
            ProjectState projectState, 
            string boreholeId,
            ILockRetriever lockRetriever,
            IClassificationProductModel classificationProductModel)
        {
            _projectState = projectState;
            _boreholeId = boreholeId;
            _lockRetriever = lockRetriever;
            _classificationProductModel = classificationProductModel;
            // A null Boreholes map gives an empty list, so the dialog shows no rows instead of
            // throwing.
            _boreholeStates =
                projectState.Boreholes?.Values.ToList() ?? new List<BoreholeState>();
            Dispatch = dispatch;
        }

        public Action<Message> Dispatch { get; }
        public ObservableCollection<BoreholeProductDisplayModel> Boreholes { get; } = new ObservableCollection<BoreholeProductDisplayModel>();

        public BoreholeProductDisplayModel Header
        {
            get { return _header; }
            private set
            {
                if (Equals(_header, value)) return;
                _header = value;
                RaisePropertyChanged(() => Header);
            }
        }

        public ICommand CancelCommand => new MvxCommand(CancelHandler);
        public ICommand GenerateCommand => new MvxCommand(GenerateHandler);
        public ICommand CloseGenerateProductsStartedPopupCommand => new MvxCommand(CloseGenerateProductsStartedPopupHandler);

        public string TotalProducts
        {
            get
            {
                var products = 0;
                // Only rows marked complete are counted; for example, a complete row with Count 3
                // and an incomplete row with Count 5 give "Total: 3 products".
                foreach (var borehole in Boreholes.Where(x => x.IsComplete))
                {
                    products += borehole.Count;
                }
                return $"Total: {products} products";
            }
        }

        private void CancelHandler()
        {
            // Closes without writing any changed completion flags to the locks.
            Close(this);
        }

        public void GenerateHandler()
        {
            // Saver was built around SaveAndStartProductGeneration in Start, so this relies on
            // Start having run.
            Saver.Start();
        }

        public void CloseGenerateProductsStartedPopupHandler()
        {
            ShowGenerateProductsStarted = false;
        }

        public bool ShowGenerateProductsStarted
        {
            get { return _showGenerateProductsStarted; }
            set
            {
                // The guard makes the close-and-refetch below happen only on a real true-to-false
                // change, not on repeated sets of false.
                if (_showGenerateProductsStarted == value)
                {
                    return;
                }

                _showGenerateProductsStarted = value;
                RaisePropertyChanged(() => ShowGenerateProductsStarted);
                RaisePropertyChanged(() => ShowGenerateProductsStarted);
                // Only hiding the popup closes the dialog; showing it leaves the dialog open.
                if (!_showGenerateProductsStarted)
                {
                    Close(this);
                    foreach (var boreholeId in _generatingBoreholes)
                    {
                        Dispatch(ActionCreator.FetchClassificationLock(_projectState._id, boreholeId, true));
                    }
                }
            }
        }

        async void SaveAndStartProductGeneration()
        {
            try
            {
            Saver.LoadingMessage = "Updating locks";

            foreach (var borehole in Boreholes)
            {
                // Rows are matched to lock records by borehole id; a borehole with no lock record
                // is skipped.
                var existingLock = LockData.FirstOrDefault(x => x.BoreholeId == borehole.BoreholeState._id);
                // A lock is written only when the user changed its completion flag, so unchanged
                // boreholes cost no remote call.
                if(existingLock != null && existingLock.IsComplete != borehole.IsComplete){
                    var spectralClassificationBoreholeLock = await _lockRetriever.GetSpectralClassificationLock(existingLock.ProjectId, existingLock.BoreholeId);
                    // The saved data keeps the borehole locked with no unlock reason, and only
                    // isComplete reflects the user's choice.
                    await spectralClassificationBoreholeLock.SetLockData(new IXTADOR.Shared.Services.Locks.DataTransferObjects.SpectralClassificationBoreholeLockDataSaveFormat { isBoreholeLocked = true, unlockReason = null, isComplete = borehole.IsComplete}, System.Threading.CancellationToken.None);
                    // Each write is followed by a 200 ms pause, so three changed boreholes add 600
                    // ms before generation starts.
                    await Task.Delay(200);    
                }
            }

            Saver.LoadingMessage = "Starting Product Generation";
            await Task.Delay(1000);

            // The returned ids are kept both for the name list below and for the lock fetches
            // dispatched when the popup closes.
            _generatingBoreholes = await _classificationProductModel.StartProjectSpectralClassificationProductGeneration(_projectState._id);
            // Ids are turned into names through the project's borehole states, and an id with no
            // matching state is dropped.
            BoreholesProductGeneratedStarted = _boreholeStates.Where(x => _generatingBoreholes.Contains(x._id)).Select(x=>x.Name).ToList();
            
            await Task.Delay(200);

            Saver.IsLoading = false;
            // IsLoading is computed, so changing Saver.IsLoading alone would not refresh bindings
            // to it.
            RaisePropertyChanged(() => IsLoading);
            ShowGenerateProductsStarted = true;
            }
            catch (Exception ex)
            {
                // Saver is left in an error state that allows retry.
                Saver.ErrorMessage = ex.Message;
                // On failure the popup is never shown, so the dialog stays open for a retry.
                Saver.IsLoading = false;
                Saver.CanRetry = true;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        /// <summary>
        /// True while either loader is busy, and false while both are still null before Start.
        /// </summary>
        public bool IsLoading => (Loader?.IsLoading ?? false) || (Saver?.IsLoading ?? false);
        public LoaderViewModel Loader
        {
            get { return _loader; }
            private set
            {
                if (Equals(_loader, value)) return;
                _loader = value;
                RaisePropertyChanged(() => IsLoading);
                RaisePropertyChanged(() => Loader);
            }
        }

        public LoaderViewModel Saver
        {
            get { return _saver; }
            private set
            {
                if (Equals(_saver, value)) return;
                _saver = value;
                // GenerateCommand is raised as well, so views can refresh the command after the
                // Saver is replaced.
                RaisePropertyChanged(() => GenerateCommand);
                RaisePropertyChanged(() => IsLoading);
                RaisePropertyChanged(() => Saver);
            }
        }

        public IEnumerable<ISpectralClassificationLockData> LockData
        {
            get { return _lockData; }
            private set
            {
                if (Equals(_lockData, value)) return;
                _lockData = value;
                RaisePropertyChanged(() => LockData);
            }
        }

        public IEnumerable<string> BoreholesProductGeneratedStarted
        {
            get { return _boreholesProductGeneratedStarted; }
            private set
            {
                if (Equals(_boreholesProductGeneratedStarted, value)) return;
                _boreholesProductGeneratedStarted = value;
                RaisePropertyChanged(() => BoreholesProductGeneratedStarted);
            }
        }

        public override void Start()
        {
            base.Start();

            Loader = new LoaderViewModel(LoadProductDetail);
            // The view shows as busy from the start, before Update triggers the actual load.
            Loader.IsLoading = true;

            Saver = new LoaderViewModel(SaveAndStartProductGeneration);
            RaisePropertyChanged(() => IsLoading);
        }

        /// <summary>
        /// Passed to every display model, including the header, so any row change refreshes the
        /// total.
        /// </summary>
        private void HandleBoreholesChanged()
        {
            RaisePropertyChanged(() => TotalProducts);
        }

        /// <summary>
        /// Set when a load begins, so later Update calls never start a second load, even if the
        /// first one failed.
        /// </summary>
        private volatile bool _loaded;
        private LoaderViewModel _loader;
        private LoaderViewModel _saver;
        private IEnumerable<ISpectralClassificationLockData> _lockData;
        private IEnumerable<string> _boreholesProductGeneratedStarted;

        public async void LoadProductDetail()
        {
            try
            {
                _loaded = true;
                Loader.IsLoading = true;
                // Clearing first means a retried load rebuilds the rows without duplicating them.
                Boreholes.Clear();

                Loader.LoadingMessage = "Loading product data";
                var productStatus = await _classificationProductModel.GetProjectSpectralClassificationProductStatus(_projectState._id, null);
                // Collects the sensor and classification group pairs seen across all boreholes,
                // ordered by hyperspectral index; this single list is shared by the header and
                // every row. Duplicates are removed according to the filter type's own equality.
                var products = productStatus.Select(
                    x => new SpectralClassificationFilter(x.SensorId, x.ClassificationGroup))
                    .Distinct()
                    .OrderBy(x => x.Sensor.GetHyperSpectralIndex())
                    .ToList();

                var boreholeLocksForProject = await _lockRetriever.GetSpectralClassificationProjectLockData(_projectState._id);
                LockData = await boreholeLocksForProject.GetLocksData(System.Threading.CancellationToken.None);

                // The header receives only the product list, with nulls for the borehole, lock and
                // statuses.
                Header = new BoreholeProductDisplayModel(null, null, products, null, HandleBoreholesChanged);
                foreach (var borehole in _boreholeStates)
                {
                    // A borehole without lock data gets a null lock in its display model.
                    var boreholeLockData = LockData.FirstOrDefault(x => x.BoreholeId == borehole._id);
                    var boreholeProducts =
                        productStatus.Where(x => x.BoreholeId == borehole._id);
                    var boreholeProductDisplayModel = new BoreholeProductDisplayModel(borehole, boreholeLockData, products, boreholeProducts, HandleBoreholesChanged);
                    Boreholes.Add(boreholeProductDisplayModel);
                }
                RaisePropertyChanged(() => TotalProducts);

                Loader.IsLoading = false;
                RaisePropertyChanged(() => IsLoading);
            }
            catch (Exception ex)
            {
                // Rows added before the failure stay in Boreholes until a retry clears them.
                Loader.ErrorMessage = ex.Message;
                Loader.IsLoading = false;
                Loader.CanRetry = true;
            }
        }

        public void Update(AppState appState)
        {
            if (_loaded)
            {
                return;
            }

            // Only the borehole this dialog was opened for gates the load, even though rows are
            // built for every borehole in the project.
            var borehole = AppStateSelectors.GetBoreholeState(appState, _boreholeId);

            if (borehole == null)
            {
                return;
            }

            // While that borehole's lock is busy nothing happens, and each later Update checks
            // again until it is free.
            if (!borehole.SpectralClassification.BoreholeLock.IsBusy)
            {
                Loader.Start();
            }
        }
    }
}
