/*
 * Wraps mineral-group display models in items that carry their own remove callback. It also drives
 * a dialog, fed by a Redux-style store, for generating mineral products across a project's
 * boreholes. The extension methods convert each MineralGroupDisplayModel, copying its colour
 * channels and binding the caller's remove action. After Init receives a project id, the dialog
 * asks for product status through Loader and rebuilds one header row plus one row per borehole
 * whenever that status's LastUpdated changes. Generating dispatches the current rows through
 * Saver, and the names of the boreholes the store reports as started are shown in a popup whose
 * closing also closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Dialogs
{
    /// <summary>
    /// Mineral-group display item whose RemoveCommand hands the item itself back to a callback, so
    /// the owner can drop it from its collection.
    /// </summary>
    public class DisplayMineralGroupWithRemove:DisplayMineralGroup
    {
        private readonly System.Action< DisplayMineralGroupWithRemove> remove;

        /// <summary>
        /// The callback is stored as given and is called with this instance every time
        /// RemoveCommand runs.
        /// </summary>
        public DisplayMineralGroupWithRemove(Action<DisplayMineralGroupWithRemove> remove)
        {
            this.remove = remove;
        }

        /// <summary>
        /// Each read builds a new MvxCommand, and the handler has no guard, so the callback must be
        /// non-null by the time the command executes.
        /// </summary>
        public ICommand RemoveCommand 
        { 
            get { return new MvxCommand(RemoveCommandHandler); }
        }

        private void RemoveCommandHandler()
        {
            remove(this);
        }
    }

    public static class DisplayMineralGroupWithRemoveExtensions
    {
        /// <summary>
        /// Converts items in list order, so the result keeps the same ordering; an empty list gives
        /// an empty collection, and every item shares the same remove callback.
        /// </summary>
        public static MvxObservableCollection<DisplayMineralGroupWithRemove> ToDisplayWithRemove(
           this List<MineralGroupDisplayModel> mineralGroups, Action<DisplayMineralGroupWithRemove> remove)
        {
            var result = new MvxObservableCollection<DisplayMineralGroupWithRemove>();
            foreach (var mineralGroup in mineralGroups)
            {
                result.Add(mineralGroup.ToDisplayWithRemove(remove));
            }

            return result;
        }

        public static DisplayMineralGroupWithRemove ToDisplayWithRemove(
            this MineralGroupDisplayModel displayModel, Action<DisplayMineralGroupWithRemove> remove)
        {
            // The factory makes the conversion start from an instance that already holds the
            // remove callback; the colour channels are then copied one by one from Colour.
            var displayMineralGroupWithRemove = displayModel.UnsafeConvert(() => new DisplayMineralGroupWithRemove(remove), false);
            displayMineralGroupWithRemove.R = displayModel.Colour.R;
            displayMineralGroupWithRemove.G = displayModel.Colour.G;
            displayMineralGroupWithRemove.B = displayModel.Colour.B;

            return displayMineralGroupWithRemove;
        }
    }

    public class ProjectMineralProductGenerationDialogViewModel : MvxComponent<AppState>
    {
        private string _projectId;
        private BoreholeProductDisplayModel _header;
        public ObservableCollection<BoreholeProductDisplayModel> Boreholes { get; } = new ObservableCollection<BoreholeProductDisplayModel>();
        /// <summary>
        /// Display names of the boreholes whose generation the store reports as started; null when
        /// the store reports none.
        /// </summary>
        private IEnumerable<string> _boreholesProductGeneratedStarted;

        public ProjectMineralProductGenerationDialogViewModel(IStore<AppState> store)
            : base(store)
        {
            // Loader tracks the product-status fetch and Saver tracks the generation request; each
            // wraps the method that dispatches its action.
            Loader = new LoaderViewModel(LoadProductDetail);
            Saver = new LoaderViewModel(StartProductGeneration);
        }

        /// <summary>
        /// Must run before store updates can match anything, since Update looks the project up by
        /// _projectId.
        /// </summary>
        public void Init(string projectId)
        {
            _projectId = projectId;
            Loader.Start();
        }

        public BoreholeProductDisplayModel Header
        {
            get { return _header; }
            private set
            {
                // Skips the change notification when the same header is assigned again.
                if (Equals(_header, value))
                {
                    return;
                }

                _header = value;
                RaisePropertyChanged(() => Header);
            }
        }

        public ICommand CancelCommand
        {
            get { return new MvxCommand(CancelHandler); }
        }

        public ICommand GenerateCommand 
        {
            get { return new MvxCommand(GenerateHandler); }
        }

        public ICommand CloseGenerateProductsStartedPopupCommand
        {
            get { return new MvxCommand(CloseGenerateProductsStartedPopupHandler); }
        }

        /// <summary>
        /// Sums Count only over rows whose IsComplete is true; for example, rows with counts 3
        /// (complete), 5 (not complete) and 2 (complete) give "Total: 5 products".
        /// </summary>
        public string TotalProducts
        {
            get
            {
                var total = 0;
                foreach (var boreholeProductDisplay in Boreholes.Where(x => x.IsComplete))
                {
                    total += boreholeProductDisplay.Count;
                }

                return string.Format("Total: {0} products", total);
            }
        }

        private void CancelHandler()
        {
            Dispatch(new CloseProjectMineralDialog(_projectId));
        }

        public void GenerateHandler()
        {
            Saver.Start();
        }

        private void LoadProductDetail()
        {
            Dispatch(ActionCreator.FetchProjectSpectralClassificationProductStatus(_projectId, false, null));
        }

        private void StartProductGeneration()
        {
            // Passes the live Boreholes collection, so the request reflects whatever the rows hold
            // at the moment Saver runs.
            Dispatch(ActionCreator.StartProjectMineralProductGeneration(_projectId, Boreholes));
        }
        
        /// <summary>
        /// Only dispatches; the dialog itself closes later if an Update finds no started boreholes
        /// and turns ShowGenerateProductsStarted off.
        /// </summary>
        public void CloseGenerateProductsStartedPopupHandler()
        {
            Dispatch(new ClearStartedProductGenerationMessage(_projectId));
        }

        private bool _showGenerateProductsStarted;
        public bool ShowGenerateProductsStarted
        {
            get
            {
                return _showGenerateProductsStarted;
            }
            set
            {
                if (_showGenerateProductsStarted == value)
                {
                    return;
                }
                _showGenerateProductsStarted = value;
                RaisePropertyChanged(() => ShowGenerateProductsStarted);

                // Turning the popup off also closes the whole dialog, so the popup's disappearance
                // ends the dialog as well.
                if (!_showGenerateProductsStarted)
                {
                    Close(this);
                }
            }
        }

        public bool IsLoading
        {
            // True while either the status fetch or the generation request reports HasInfo.
            get { return Loader.HasInfo || Saver.HasInfo; }
        }

        public LoaderViewModel Loader { get; }
        public LoaderViewModel Saver { get; }

        public IEnumerable<string> BoreholesProductGeneratedStarted
        {
            get { return _boreholesProductGeneratedStarted; }
            private set
            {
                if (Equals(_boreholesProductGeneratedStarted, value))
                {
                    return;
                }
                _boreholesProductGeneratedStarted = value;
                RaisePropertyChanged(() => BoreholesProductGeneratedStarted);
            }
        }

        /// <summary>
        /// Handed to every row, including the header, so any row change refreshes the total.
        /// </summary>
        private void HandleBoreholesChanged()
        {
            RaisePropertyChanged(() => TotalProducts);
        }

        protected override void Update(AppState appState)
        {
            var project = AppStateSelectors.GetProject(appState, _projectId);
            if (project == null)
            {
                return;
            }

            var spectralClassificationState = project.SpectralClassification;
            // Any other dialog state in the store means this dialog is no longer wanted, so it
            // closes itself without touching the rows.
            if (spectralClassificationState.Dialog.Object != ProjectSpectralClassificationState.ProjectMineralDialog.GenerateProduct)
            {
                Close(this);
                return;
            }

            Loader.IsLoading = spectralClassificationState.ProductStatus.IsBusy;
            Loader.ErrorMessage = spectralClassificationState.ProductStatus.Exception?.Message;
            // Rows are rebuilt only when DidChange reports a new LastUpdated under this key, so
            // unrelated store updates keep the existing row objects.
            if (DidChange(spectralClassificationState.ProductStatus.LastUpdated, "ProductStatus"))
            {
                UpdateProductStatus(project);
            }

            Saver.IsLoading = spectralClassificationState.GeneratingBoreholes.IsBusy;
            Saver.ErrorMessage = spectralClassificationState.GeneratingBoreholes.Exception?.Message;
            // Tracked under its own key so the status and generation timestamps are compared
            // independently.
            if (DidChange(spectralClassificationState.GeneratingBoreholes.LastUpdated, "StartedProductGeneration"))
            {
                UpdateStartedProductGeneration(project);
            }

            RaisePropertyChanged(() => IsLoading);
        }

        private void UpdateStartedProductGeneration(ProjectState project)
        {
            if (project.SpectralClassification.GeneratingBoreholes.Object != null)
            {
                var stringList = new List<string>();

                // Keeps the store's order, and ids with no matching borehole are listed as
                // "Unknown : " followed by the id, so every started id appears once.
                foreach (var boreholeId in project.SpectralClassification.GeneratingBoreholes.Object)
                {
                    BoreholeState borehole;
                    if (project.Boreholes.TryGetValue(boreholeId, out borehole))
                    {
                        stringList.Add(borehole.Name);
                    }
                    else
                    {
                        stringList.Add("Unknown : " + boreholeId);
                    }
                }
                BoreholesProductGeneratedStarted = stringList;
            }
            else
            {
                BoreholesProductGeneratedStarted = null;
            }
            // A non-null list, even an empty one, shows the popup; null hides it and, through the
            // setter, closes the dialog.
            ShowGenerateProductsStarted = BoreholesProductGeneratedStarted != null;
        }

        private void UpdateProductStatus(ProjectState project)
        {
            // Relies on ProductStatus.Object, its Products and its Locks being non-null whenever
            // this runs.
            var productStatus = project.SpectralClassification.ProductStatus.Object;
            var products = productStatus.Products;
            var locks = productStatus.Locks;
            // One column filter per distinct sensor and classification-group pair, ordered by the
            // sensor's hyperspectral index; the header and every row share this list so their
            // columns line up.
            var filters = products.Select(x => new SpectralClassificationFilter(x.SensorId, x.ClassificationGroup)).Distinct().OrderBy(x => x.Sensor.GetHyperSpectralIndex()).ToList();
            Boreholes.Clear();

            // The header row carries only the filters, with no borehole, locks or products.
            Header = new BoreholeProductDisplayModel(null, null, filters, null, HandleBoreholesChanged);

            // Rows are sorted by borehole name; a borehole with no products gets an empty
            // sequence, and one with no lock entry gets null.
            foreach (var borehole in project.Boreholes.Values.OrderBy(x => x.Name))
            {
                var boreholeProducts = products.Where(x => x.BoreholeId == borehole._id);
                var boreholeLocks = locks.FirstOrDefault(x => x.BoreholeId == borehole._id);

                var boreholeProductDisplay = new BoreholeProductDisplayModel(
                    borehole, boreholeLocks, filters, boreholeProducts, HandleBoreholesChanged);

                Boreholes.Add(boreholeProductDisplay);
            }

            RaisePropertyChanged(() => TotalProducts);
        }
    }
}
