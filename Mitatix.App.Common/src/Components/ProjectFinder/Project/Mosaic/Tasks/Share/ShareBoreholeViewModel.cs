/*
 * Drives a dialog that shares the current borehole view as a web link through a Redux-style store.
 * The constructor hands ShareView to a LoaderViewModel, and ShareCommand starts that loader.
 * ShareView dispatches ShareBoreholeViewAction with the chosen name, the id of any existing share
 * being updated, and the product ids of every collected warning. Update receives each AppState
 * and, gated by DidChange keys, copies the share result into the loader, URL and HasShared. It
 * also rebuilds the list of existing shares for the current borehole and, under the "initialize"
 * key, gathers warnings about content the web view cannot show and requests existing shares when
 * they are stale. Accept and reject both dispatch ShareBoreholeViewClosed and then close the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.Settings.Action;
using IXTADOR.Shared.Services.Clipboard;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Tasks.Share
{
    /// <summary>
    /// Dialog state moves through three phases. It is busy while the loader runs, in share mode
    /// before a link exists, and in done mode once a URL has arrived, which enables only Accept.
    /// </summary>
    public class ShareBoreholeViewModel : MvxComponent<AppState>
    {

        #region Fields

        IClipboardService _clipboardService;
        IWebViewUnsupportedProducts  _unsupportedProductsService;

        LoaderViewModel _loader;
        string _title;
        string _shareUrl;
        string _shareHint;
        bool _hasShared;
        string _name;

        /// <summary>
        /// Filled during the "initialize" pass of Update. Its ProductId values travel with the
        /// share action, and HasWarnings reports whether it holds any.
        /// </summary>
        public List<ProductWarning> Warnings { get; } = new List<ProductWarning>();

        /// <summary>
        /// When set, the dialog updates this existing share instead of creating a new one, and
        /// AcceptText shows UPDATE.
        /// </summary>
        ShareLinkMenuItem _itemToUpdate;

        /// <summary>
        /// Id of the share whose workspace is currently selected, with the share prefix removed. It
        /// is used to preselect ItemToUpdate when the share list is rebuilt.
        /// </summary>
        string _shareId;

        ObservableCollection<ShareLinkMenuItem> _shareLinkMenuItems = new ObservableCollection<ShareLinkMenuItem>();

        #endregion

        #region Constructors

        public ShareBoreholeViewModel(IStore<AppState> store, IClipboardService clipboardService, IWebViewUnsupportedProducts unsupportedProductsService) : base(store)
        {
            _clipboardService = clipboardService;
            _unsupportedProductsService = unsupportedProductsService;

            // ShareView is given to the loader, so the share request goes through the loader's
            // Start instead of being dispatched directly by a command.
            Loader = new LoaderViewModel(ShareView);
        }

        #endregion

        #region ICommand Bindings

        /// <summary>
        /// Each command is an expression-bodied property, so every read builds a new MvxCommand.
        /// Raising PropertyChanged for a command makes bindings re-read it and pick up the new
        /// instance.
        /// </summary>
        public ICommand ShareCommand => new MvxCommand(() =>
        {
            Loader.LoadingMessage = $"Generating web link";
            Loader.Start();
        });

        /// <summary>
        /// Accept and reject perform the same close sequence and differ only in their guard. Accept
        /// is allowed once a link exists and nothing is loading.
        /// </summary>
        public ICommand AcceptCommand => new MvxCommand(() =>
        {
            if (!CanAccept) return;
            Dispatch(new ShareBoreholeViewClosed());
            Close(this);
        });

        public ICommand RejectCommand => new MvxCommand(() =>
        {
            if (!CanReject) return;
            Dispatch(new ShareBoreholeViewClosed());
            Close(this);
        });

        public ICommand CopyUrlCommand => new MvxCommand(() =>
        {
            try
            {
                // An empty or null URL only sets an error hint and never touches the clipboard.
                if (string.IsNullOrEmpty(ShareUrl))
                {
                    ShareHint = $"Error: No URL available to copy.";
                    return;
                }

                // Any exception thrown by the clipboard service is caught below and shown in
                // ShareHint, so it does not leave the command.
                _clipboardService.SetText(ShareUrl);
                ShareHint = $"The URL has been copied to your clipboard.";
            }
            catch (Exception ex)
            {
                ShareHint = $"Error: {ex.Message}{Environment.NewLine}Failed to copy to clipboard. Are you using a clipboard manager? Try closing it and retrying.";
            }
        });

        #endregion

        #region Properties

        public LoaderViewModel Loader
        {
            get => _loader;
            private set
            {
                if (Equals(_loader, value)) return;
                _loader = value;
                // CanAccept and CanReject are computed from Loader.IsLoading. Replacing the loader
                // can therefore change them, so they and their commands are re-raised.
                RaisePropertyChanged(() => ShareCommand);
                RaisePropertyChanged(() => CanAccept);
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => CanReject);
                RaisePropertyChanged(() => RejectCommand);
                RaisePropertyChanged(() => Loader);
            }
        }

        public bool EscapeRejects => true;

        public bool EnterAccepts => true;

        public string Title
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value)) return;
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string ShareUrl
        {
            get => _shareUrl;
            set
            {
                if (string.Equals(_shareUrl, value)) return;
                _shareUrl = value;
                // The copy command is re-raised whenever the URL changes, so bindings fetch a
                // fresh command alongside the new URL.
                RaisePropertyChanged(() => CopyUrlCommand);
                RaisePropertyChanged(() => ShareUrl);
            }
        }

        public string ShareHint
        {
            get => _shareHint;
            set
            {
                if (string.Equals(_shareHint, value)) return;
                _shareHint = value;
                RaisePropertyChanged(() => ShareHint);
            }
        }

        public bool HasShared
        {
            get => _hasShared;
            private set
            {
                if (_hasShared == value) return;
                _hasShared = value;
                // Changing HasShared switches the dialog between share mode and done mode. That
                // changes CanReject, CanAccept and the accept label, so all of them are re-raised.
                RaisePropertyChanged(() => CanReject);
                RaisePropertyChanged(() => RejectCommand);
                RaisePropertyChanged(() => CanAccept);
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => AcceptText);
                RaisePropertyChanged(() => HasShared);
            }
        }

        /// <summary>
        /// When not loading, CanReject equals !HasShared, so CanAccept reduces to HasShared. For
        /// example, with HasShared false, CanReject is true and CanAccept is false. While loading,
        /// both are false.
        /// </summary>
        public bool CanAccept => !Loader.IsLoading && !CanReject;

        public bool CanReject => !Loader.IsLoading && !HasShared;

        /// <summary>
        /// Shows OK after a link is produced. Before that it shows UPDATE when an existing share is
        /// selected and SHARE for a new link.
        /// </summary>
        public string AcceptText => HasShared ? "OK" : ItemToUpdate == null ? "SHARE" : "UPDATE";

        public string RejectText => "CANCEL";

        public bool HasWarnings => Warnings.Any();

        public int Width => 640;

        public int Height => 240;


        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value)) return;
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public ShareLinkMenuItem ItemToUpdate
        {
            get => _itemToUpdate;
            set
            {
                if (Equals(_itemToUpdate, value)) return;
                _itemToUpdate = value;
                RaisePropertyChanged(() => AcceptText);
                RaisePropertyChanged(() => ItemToUpdate);

                // Selecting a share copies its name into Name, which ShareView then sends.
                // Clearing the selection sets Name to null.
                Name = _itemToUpdate?.Name;
            }
        }

        public ObservableCollection<ShareLinkMenuItem> ShareLinkMenuItems
        {
            get => _shareLinkMenuItems;
            set
            {
                if (Equals(_shareLinkMenuItems, value)) return;
                _shareLinkMenuItems = value;
                RaisePropertyChanged(() => ShareLinkMenuItems);
            }
        }

        #endregion

        #region Methods

        public void ShareView()
        {
            // The id is null when no existing share is selected or its DTO is missing.
            Dispatch(new ShareBoreholeViewAction(Name, ItemToUpdate?.OriginalDto?._id, Warnings.Select(x => x.ProductId)));
        }

        #endregion

        #region Method Override

        protected override void Update(AppState state)
        {
            // Mirrors the share operation's state only when DidChange reports a new ChangedDate
            // for it under the "Update" key.
            if (DidChange(state.ComponentState.ShareBoreholeState.ChangedDate, "Update"))
            {
                Loader.ErrorMessage = state.ComponentState.ShareBoreholeState.ErrorMessage;
                // Busy covers both the share request and the fetch of existing shares, so the
                // buttons stay disabled while either is running.
                Loader.IsLoading = state.ComponentState.ShareBoreholeState.IsBusy || state.ManageSharesState.Loading;
                ShareUrl = state.ComponentState.ShareBoreholeState.ShareUrl;
                // A share counts as done as soon as the state carries a non-blank URL.
                HasShared = !string.IsNullOrWhiteSpace(ShareUrl);
            }

            // The share list is rebuilt only when a borehole is selected. Only shares whose
            // BoreholeId matches it are kept.
            if (DidChange(state.ManageSharesState.ChangedDate, "ManageShares") && !string.IsNullOrEmpty(state.NavigationState.BoreholeId))
            {
                //Build up current shares
                var sharedItems = state.ManageSharesState.SharedViews
                    .Where(x => x.BoreholeId == state.NavigationState.BoreholeId)
                    .Select(x => new ShareLinkMenuItem { OriginalDto = x })
                    .ToList();

                //Quick check to update menu items if changed
                if (ShareLinkMenuItems.Count != sharedItems.Count())
                {
                    //We can't diff it so just clear and re-add
                    ShareLinkMenuItems.Clear();
                    // The list is refilled only when the number of matching shares differs from
                    // the current count.
                    foreach (var item in sharedItems)
                    {
                        ShareLinkMenuItems.Add(item);
                    }

                    //Update share items from URL
                    if (!string.IsNullOrEmpty(_shareId))
                    {
                        // Preselects the share matching the id taken from the selected workspace.
                        // If none matches, ItemToUpdate becomes null, which also resets Name.
                        ItemToUpdate = ShareLinkMenuItems.FirstOrDefault(x => x.OriginalDto._id == _shareId);
                    }
                }

                // Recomputed here because the share-list fetch alone can start or finish loading
                // without the share state changing.
                Loader.IsLoading = state.ComponentState.ShareBoreholeState.IsBusy || state.ManageSharesState.Loading;
            }

            // Setup pass keyed "initialize", compared against the fixed DateTime.MinValue. It
            // needs a selected project.
            if (DidChange(DateTime.MinValue, "initialize") && !string.IsNullOrWhiteSpace(state.NavigationState.ProjectId))
            {
                var projectState = AppStateSelectors.GetProject(state, state.NavigationState.ProjectId);

                //Found current share id
                var currentId = projectState.SelectedWorkspace?._id;
                if (!string.IsNullOrWhiteSpace(currentId) && currentId.StartsWith(WorkspaceDTO.ShareIdPrefix))
                {
                    // Replace removes every occurrence of the prefix, so "<prefix>abc" becomes
                    // "abc".
                    _shareId = currentId.Replace(WorkspaceDTO.ShareIdPrefix, "");
                }

                //Validate reports
                if (projectState.SelectedWorkspace != null)
                {
                    //Validate the reports
                    foreach (var report in projectState.SelectedWorkspace.Graphs)
                    {
                        //No settings don't need to warn
                        if (report.Settings == null) continue;

                        //Linked graphs are not supported
                        if (report.Settings.LinkedReport != null)
                        {
                            // The else-if chain gives each report at most one warning, taken from
                            // the first rule that matches in this order. A report with both linked
                            // and statistics settings gets only the linked-report message.
                            Warnings.Add(new ProductWarning(report.FileTypeId, report.Title, "Linked reports will not be shared."));
                        }

                        //Statistics is not supported
                        else if (report.Settings.ShowStatistics)
                        {
                            Warnings.Add(new ProductWarning(report.FileTypeId, report.Title, "Report statistics is not supported in the webview."));
                        }

                        //Normalization is not supported
                        else if (report.Settings.Normalize)
                        {
                            Warnings.Add(new ProductWarning(report.FileTypeId, report.Title, "Report normalization is not supported in the webview."));
                        }

                        //Color overwriting is not supported
                        else if (report.Settings.OverrideGraphColours)
                        {
                            Warnings.Add(new ProductWarning(report.FileTypeId, report.Title, "Overriding the report colours is not supported in the webview."));
                        }

                        //Show vertical lines is not supported
                        else if (report.Settings.ShowVerticalLines)
                        {
                            Warnings.Add(new ProductWarning(report.FileTypeId, report.Title, "Report range lines settings is not supported in the webview."));
                        }

                        //Show range heatmap is not supported
                        else if (report.Settings.ShowRangeHeatmap)
                        {
                            Warnings.Add(new ProductWarning(report.FileTypeId, report.Title, "Report range colour bar settings is not supported in the webview."));
                        }

                        //Heatmap is not supported
                        else if (report.Settings.Heatmap)
                        {
                            Warnings.Add(new ProductWarning(report.FileTypeId, report.Title, "Report Heatmap settings is not supported in the webview."));
                        }

                        //Bubble size is not supported
                        else if (report.Settings.BubbleSize != 100)
                        {
                            // Any bubble size other than exactly 100 produces a warning.
                            Warnings.Add(new ProductWarning(report.FileTypeId, report.Title, "Report Bubble Size settings is not supported in the webview."));
                        }

                        //All supported
                        else if (!report.Settings.GraphType.HasValue
                                 || report.Settings.GraphType.Value == ReportDisplayType.ColouredLine
                                 || report.Settings.GraphType.Value == ReportDisplayType.Table
                                 || report.Settings.GraphType.Value == ReportDisplayType.Bubble
                                 || report.Settings.GraphType.Value == ReportDisplayType.ColonByValue
                                 || report.Settings.GraphType.Value == ReportDisplayType.Colon
                                 || report.Settings.GraphType.Value == ReportDisplayType.ColonByError
                                 || report.Settings.GraphType.Value == ReportDisplayType.DoubleShaded
                                 || report.Settings.GraphType.Value == ReportDisplayType.ColouredColon)
                        {
                            //Nothing to warn
                        }

                        //Unsupported display type
                        else
                        {
                            // Reached for any display type outside the accepted list above. The
                            // message includes the enum value's name.
                            Warnings.Add(new ProductWarning(report.FileTypeId, report.Title, $"The selected display type ({report.Settings.GraphType}) is not supported in the webview."));
                        }
                    }

                    //Validate the legacy products
                    foreach (var unsupportedProduct in _unsupportedProductsService.UnsupportedProducts)
                    {
                        // Each unsupported product pairs a layer UniqueId key with a message
                        // value. A warning is added only when the selected workspace holds a layer
                        // with that id, and the layer title is used.
                        var layer = projectState.SelectedWorkspace.Layers.FirstOrDefault(x => x.UniqueId == unsupportedProduct.Key);
                        if (layer == null)
                        {
                            continue;
                        }
                        Warnings.Add(new ProductWarning(unsupportedProduct.Key, layer.Title, unsupportedProduct.Value));
                    }
                }

                //Parse on page reports
                var boreholeItemsViewModel = BoreholeItemsContainerViewModel.GetCurrent();
                // GetCurrent can return null, in which case no on-page reports are checked.
                if (boreholeItemsViewModel != null)
                {
                    //Add warnings on imported graph reports
                    foreach (var graphItem in boreholeItemsViewModel.Items.Where(x => x.IsImportedReport))
                    {
                        // Imported graph reports are not part of the share, so they are flagged as
                        // visible only to the current user.
                        Warnings.Add(new ProductWarning(graphItem.InstanceId, graphItem.Title, "This report is only visible to you and will not be shared."));
                    }


                    //Add warnings on imported boundary reports
                    foreach (var boundaryItem in boreholeItemsViewModel.BoundaryItems.Where(x => x.IsImportedReport || string.IsNullOrWhiteSpace(x.FileId)))
                    {
                        // Boundary items with a blank FileId are flagged the same way as imported
                        // ones.
                        Warnings.Add(new ProductWarning(boundaryItem.InstanceId, boundaryItem.Title, "This report is only visible to you and will not be shared."));
                    }
                }

                // Existing shares are fetched when they have never been loaded (ChangedDate still
                // MinValue) or were last changed more than 8 hours ago. For example, a ChangedDate
                // 9 hours old triggers a reload.
                if (state.ManageSharesState.ChangedDate == DateTime.MinValue || state.ManageSharesState.ChangedDate < DateTime.Now.AddHours(-8))
                {
                    //We only get all the shares if we haven't before or 8 hrs (timeout) has passed
                    Dispatch(new RetrieveExistingSharesAction(true));
                    // The loader is set busy right away. The later ManageShares update recomputes
                    // IsLoading from the store.
                    Loader.IsLoading = true;
                    Loader.LoadingMessage = "Loading...";
                }

                
            }

            // These two properties read Loader.IsLoading, which the steps above change directly
            // without going through the Loader setter. They are raised after every update so the
            // buttons refresh.
            RaisePropertyChanged(() => CanAccept);
            RaisePropertyChanged(() => CanReject);
        }

        #endregion

        #region SubClasses

        public class ShareLinkMenuItem
        {
            /// <summary>
            /// Falls back to project name, borehole name and creation date when the DTO has no
            /// name. OriginalDto must be set before Name is read.
            /// </summary>
            public string Name => OriginalDto.Name ?? $"{OriginalDto.ProjectName} - {OriginalDto.BoreholeName} {OriginalDto.CreatedDate}";
            public SharedViewDto OriginalDto { get; set; }
        }

        #endregion
    }
}
