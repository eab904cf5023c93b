/*
 * Binds one configured layer to a row in the overlay panel. It exposes the layer's title, its
 * opacity as a 0–100 integer, drag-and-drop flags and the alternative products the user can switch
 * to. User actions become dispatcher messages, tagged with the current ProjectId and BoreholeId,
 * that update the mosaic or show, hide, remove or swap the layer. Changing Product or Opacity
 * writes through to the shared ConfiguredLayer. Export marks that layer as loading while the image
 * exporter runs on a background task, and renaming and opening a website are delegated to optional
 * callbacks from the owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Services.Image;
using MvvmCross.Core.ViewModels;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.Website.Messages;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Mitatix.App.Common.Services.CsvExporters;

namespace Mitatix.App.Common.Services.Image
{
    public class OverlayConfiguration : MvxNotifyPropertyChanged
    {
        readonly IDispatcher _dispatcher;
        readonly ConfiguredLayer _configuredLayer;
        readonly IImageExporter _imageExporter;

        readonly Action<OverlayConfiguration> _renameAction;
        readonly Action _viewModelDelegate;

        int _opacity;
        ImageProductSubSection _product;

        bool _isDropTarget;

        /// <summary>
        /// These flag setters return early on an unchanged value, so bindings are notified only of
        /// real changes.
        /// </summary>
        public bool IsDropTarget {
            get { return _isDropTarget; }
            set
            {
                if (_isDropTarget == value)
                {
                    return;
                }

                _isDropTarget = value;
                RaisePropertyChanged(() => this.IsDropTarget);
            }
        }

        bool _isDragging;

        public bool IsDragging
        {
            get { return _isDragging; }
            set
            {
                if (_isDragging == value)
                {
                    return;
                }

                _isDragging = value;
                RaisePropertyChanged(() => this.IsDragging);
            }
        }

        bool _isVisible;

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                RaisePropertyChanged(() => this.IsVisible);
            }
        }

        /// <summary>
        /// alternativeImageProducts must be non-empty, since First() throws on an empty sequence.
        /// If the first product is in "Background Colour Images" the list is ordered by
        /// DisplayOrder, otherwise by alias name. Order is copied once here, and opacity is scaled
        /// to a percentage with truncation, e.g. 0.755 becomes 75.
        /// </summary>
        public OverlayConfiguration(
            ConfiguredLayer configuredLayer,
            IEnumerable<ImageProductSubSection> alternativeImageProducts,
            IDispatcher dispatcher,
            IImageExporter imageExporter,
            Action<OverlayConfiguration> renameAction = null,
            Action ViewModelDelegate = null
            )
            {
            this._configuredLayer = configuredLayer;
            if (alternativeImageProducts.First().SectionName == "Background Colour Images")
            {
                this.ImageProducts = alternativeImageProducts.OrderBy(x => x.DisplayOrder);
            }
            else
            {
                this.ImageProducts = alternativeImageProducts.OrderBy(x => x.AliasName);
            }
            this._dispatcher = dispatcher;
            this._product = _configuredLayer.Product;
            this.Order = _configuredLayer.Order;
            this._opacity = (int)(_configuredLayer.Opacity * 100);
            _imageExporter = imageExporter;
            _renameAction = renameAction;
            _viewModelDelegate = ViewModelDelegate;
        }

        bool _canUpdateMosaic;

        public bool CanUpdateMosaic
        {
            get { return _canUpdateMosaic; }
            set
            {
                if (_canUpdateMosaic == value)
                {
                    return;
                }

                _canUpdateMosaic = value;
                RaisePropertyChanged(() => this.CanUpdateMosaic);
            }
        }

        string _projectId;
        string _boreholeId;

        /// <summary>
        /// The comparison ignores case, so changing "ABC" to "abc" raises nothing. Notifying
        /// UpdateMosaicCommand and ShowCommand makes bindings fetch fresh commands, whose handlers
        /// read the current ids when they run.
        /// </summary>
        public string ProjectId
        {
            get { return _projectId; }
            set
            {
                if (string.Equals(_projectId, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _projectId = value;
                RaisePropertyChanged(() => this.UpdateMosaicCommand);
                RaisePropertyChanged(() => this.ShowCommand);
                RaisePropertyChanged(() => this.ProjectId);
            }
        }

        public string BoreholeId
        {
            get { return _boreholeId; }
            set
            {
                if (string.Equals(_boreholeId, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _boreholeId = value;
                RaisePropertyChanged(() => this.UpdateMosaicCommand);
                RaisePropertyChanged(() => this.ShowCommand);
                RaisePropertyChanged(() => this.BoreholeId);
            }
        }

        /// <summary>
        /// A layer with order 0 can neither be deleted nor have its opacity changed.
        /// </summary>
        public bool CanBeDeleted
        {
            get { return Order != 0; }
        }

        public bool CanChangeOpacity
        {
            get { return Order != 0; }
        }

        public ConfiguredLayer ConfiguredLayer
        {
            get { return _configuredLayer; }
        }

        public string Title
        {
            get { return this.ConfiguredLayer.Title; }
        }

        public string Description
        {
            get { return this.ConfiguredLayer.Description; }
        }

        public string SensorName
        {
            get { return _configuredLayer.SensorName; }
        }

        /// <summary>
        /// The new product is always pushed into the shared ConfiguredLayer. A ChangeLayerMessage
        /// carrying the previous product's UniqueId is dispatched only when the ProductId differs,
        /// so swapping between objects with the same ProductId updates the layer without a message.
        /// </summary>
        public ImageProductSubSection Product
        {
            get { return _product; }
            set
            {
                if (Equals(_product, value))
                {
                    return;
                }
                var _initialProduct = _product;
                _product = value;
                RaisePropertyChanged(() => Product);
                _configuredLayer.Product = _product;
                if (_initialProduct?.ProductId == _product?.ProductId)
                {
                    return;
                }
                _dispatcher.Dispatch(new ChangeLayerMessage(ProjectId, BoreholeId, this._configuredLayer, _initialProduct.UniqueId));
                RaisePropertyChanged(() => Product);
            }
        }

        public IEnumerable<ImageProductSubSection> ImageProducts { get; }

        /// <summary>
        /// Each read creates a new command; its handler uses ProjectId and BoreholeId as they are
        /// when it executes.
        /// </summary>
        public System.Windows.Input.ICommand UpdateMosaicCommand
        {
            get
            {
                return new MvxCommand(UpdateMosaic);
            }
        }

        /// <summary>
        /// Requests a mosaic image update and then a forced download of box products for the same
        /// product, in that order.
        /// </summary>
        void UpdateMosaic()
        {
            _dispatcher.Dispatch(new Components.ProjectFinder.Project.Mosaic.Layers.Messages.UpdateMosaicImageMessage(ProjectId, BoreholeId, _configuredLayer.Product));
            _dispatcher.Dispatch(new ForceDownloadBoxProductsMessage(ProjectId, BoreholeId, _configuredLayer.Product));
        }
        
        public System.Windows.Input.ICommand DeleteCommand
        {
            get
            {
                return new MvxCommand(Delete);
            }
        }

        /// <summary>
        /// Removes the layer from the workspace and then hides it, with both messages keyed only by
        /// the product's UniqueId.
        /// </summary>
        public void Delete()
        {
            _dispatcher.Dispatch(new RemoveLayerFromWorkspaceMessage(_configuredLayer.Product.UniqueId));
            _dispatcher.Dispatch(new HideLayerMessage(_configuredLayer.Product.UniqueId));
        }
        
        public System.Windows.Input.ICommand ShowCommand
        {
            get
            {
                return new MvxCommand(Show);
            }
        }

        public void Show()
        {
            _dispatcher.Dispatch(new ShowLayerMessage(ProjectId, BoreholeId, _configuredLayer.Product, _configuredLayer.WorkspaceLayer));
        }

        public System.Windows.Input.ICommand HideCommand
        {
            get
            {
                return new MvxCommand(Hide);
            }
        }

        public System.Windows.Input.ICommand ShowWebsiteCommand
        {
            get
            {
                // The owner's callback runs before the URL is parsed; new Uri throws
                // UriFormatException for a relative or malformed string, so only absolute URLs
                // reach the dispatcher.
                return new MvxCommand<string>((url) => {
                    _viewModelDelegate?.Invoke();
                    var uri = new Uri(url);
                    _dispatcher.Dispatch(new NavigateToUrl(uri, true, "Additional information"));
                });
            }
        }

        public void Hide()
        {
            _dispatcher.Dispatch(new HideLayerMessage(_configuredLayer.Product.UniqueId));
        }

        public System.Windows.Input.ICommand RenameCommand
        {
            get
            {
                // Passes this configuration to the owner's rename callback; with no callback the
                // command does nothing.
                return new MvxCommand(() => _renameAction?.Invoke(this));
            }
        }

        /// <summary>
        /// Fixed at construction from the layer's order and never refreshed, so CanBeDeleted and
        /// CanChangeOpacity keep their initial answers.
        /// </summary>
        public int Order { get; }

        Action _deleteAction;
        public Action DeleteAction
        {
            get => _deleteAction;
            set
            {
                if (Equals(_deleteAction, value))
                {
                    return;
                }

                _deleteAction = value;
                RaisePropertyChanged(() => this.DeleteAction);
            }
        }

        /// <summary>
        /// Stored as a whole percentage and written to the layer as a fraction, e.g. 40 becomes
        /// 0.4.
        /// </summary>
        public int Opacity
        {
            get { return _opacity; }
            set
            {
                if (_opacity == value)
                {
                    return;
                }

                _opacity = value;
                RaisePropertyChanged(() => this.Opacity);
                _configuredLayer.Opacity = _opacity / 100.0;
                RaisePropertyChanged(() => this.Opacity);
            }

        }

        bool _canRename;
        public bool CanRename
        {
            get { return _canRename; }
            set
            {
                if (_canRename == value)
                {
                    return;
                }
                _canRename = value;
                RaisePropertyChanged(() => this.CanRename);
            }
        }

        public System.Windows.Input.ICommand ExportCommand
        {
            get
            {
                return new MvxAsyncCommand(Export);
            }
        }
        /// <summary>
        /// LoadCount is set to 1 before the export and back to 0 after it completes, so the layer
        /// reports IsLoading and disables CanBeExported while the exporter runs on a thread-pool
        /// task.
        /// </summary>
        public async Task Export()
        {
            _configuredLayer.LoadCount = 1;
            await Task.Run(() => _imageExporter.Export(Product, _configuredLayer));
            _configuredLayer.LoadCount = 0;
        }
    }
}
