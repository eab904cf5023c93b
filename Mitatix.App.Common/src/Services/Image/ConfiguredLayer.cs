/*
 * Wraps one image product sub-section as a displayable layer, optionally overlaid by a workspace
 * layer whose title, description and order take precedence over the product's own values. Most
 * read-only properties are computed from Product on each read, so replacing Product changes what
 * they return. Only IsHd, DisplayGroup, Order and LoadCount raise change notifications. LoadCount
 * drives IsLoading and CanBeExported, whose notifications are posted to the main thread.
 */
using System;
using System.Linq.Expressions;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Services.Image
{
    public class ConfiguredLayer : MvxNotifyPropertyChanged
    {
        public ConfiguredLayer(ImageProductSubSection product, double opacity, int order, WorkspaceLayer workspaceLayer = null)
        {
            _workspaceLayer = workspaceLayer;
            Product = product;
            Opacity = opacity;
            _order = order;
        }
        WorkspaceLayer _workspaceLayer;
        /// <summary>
        /// Null assignments are ignored, so once attached, a workspace layer cannot be removed. A
        /// later assignment is accepted only when its UniqueId matches the current one; otherwise
        /// it throws ArgumentException.
        /// </summary>
        public WorkspaceLayer WorkspaceLayer
        {
            get => _workspaceLayer;
            set
            {
                if (value == null)
                {
                    return;
                }

                if (_workspaceLayer != null)
                {
                    if (_workspaceLayer?.UniqueId != value?.UniqueId)
                    {
                        throw new ArgumentException("Cannot change the workspce layer");
                    }
                }

                _workspaceLayer = value;
            }
        }

        bool _isHd;

        public bool IsHd
        {
            get
            {
                return this._isHd;
            }
            set
            {
                this._isHd = value;
                base.RaisePropertyChanged(() => this.IsHd);
            }
        }

        /// <summary>
        /// True only when the workspace layer supplies a non-blank title.
        /// </summary>
        public bool HasWorkspaceOverride => !string.IsNullOrWhiteSpace(_workspaceLayer?.Title);
        public bool CanHide => _workspaceLayer != null;
        public string Id
        {
            get { return Product.ProductId; }
        }

        ImageProductSubSection _product;

        public ImageProductSubSection Product { 
            get => _product;
            set
            {
                _product = value;
            }
        }
     
        public string SensorName
        {
            get { return Product.SensorName; }
        }

        public Sensor Sensor
        {
            get { return Product.Sensor; }
        }

        public string SectionName
        {
            get { return Product.SectionName; }
        }

        /// <summary>
        /// A non-empty alias takes precedence; otherwise the product's own name is used.
        /// </summary>
        public string SubSectionName
        {
            get
            {
                if (Product.AliasName != null && Product.AliasName != "")
                {
                    return Product.AliasName;
                }
                return Product.Name;
            }
        }

        public string SensorDescription
        {
            get { return Product.Sensor.GetDescription(); }
        }

        public string ProductDescription
        {
            get { return Product.Description; }
        }

        //Properties added to handle combining layer and subsection information into the overlay config
        public string FullTitle
        {
            // Falls back to "SubSectionName (SensorDescription)", e.g. "Core (Optical)", only when
            // there is no workspace title at all; a blank workspace title is returned as it is,
            // unlike in Title below.
            get { return _workspaceLayer?.Title ?? (SubSectionName + " (" + SensorDescription + ")"); }
        }

        /// <summary>
        /// Prefers a non-blank workspace title, then a non-blank sub-section name, and returns null
        /// rather than an empty string when neither exists.
        /// </summary>
        public string Title
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_workspaceLayer?.Title))
                {
                    if (string.IsNullOrWhiteSpace(SubSectionName))
                    {
                        return null;
                    }

                    return SubSectionName;
                }

                return _workspaceLayer?.Title;
            }
        }

        /// <summary>
        /// Same precedence as Title: a non-blank workspace description wins, then the product
        /// description, otherwise null.
        /// </summary>
        public string Description
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_workspaceLayer?.Description))
                {
                    if (string.IsNullOrWhiteSpace(Product.Description))
                    {
                        return null;
                    }
                    return Product.Description;
                }

                return _workspaceLayer?.Description;
            }
        }

        public bool HasDescription => !string.IsNullOrWhiteSpace(Description);

        /// <summary>
        /// True only when both descriptions are non-empty and differ, so the product's own
        /// description is not the one Description shows.
        /// </summary>
        public bool HasSecondaryDescription
        {
            get
            {
                if (!string.IsNullOrEmpty(_workspaceLayer?.Description) && !string.IsNullOrEmpty(Product.Description))
                {
                    return _workspaceLayer?.Description != Product.Description;
                }
                return false;
            }
        }
        public string URLForMoreInfo {
            get 
            {
                // An empty URL becomes null, and a null URL is also returned as null.
                if(Product.InfoUrl != "")
                {
                    return Product.InfoUrl;
                }
                return null;
            }
        }

        public bool AdvancedUser
        {
            get { return Product.AdvancedUser; }
        }

        int _displayGroup;
        public int DisplayGroup
        {
            get
            {
                return this._displayGroup;
            }
            set
            {
                this._displayGroup = value;
                base.RaisePropertyChanged(() => this.DisplayGroup);
            }
        }

        public ProductType Type
        {
            get { return Product.Type; }
        }

        double _opacity;
        /// <summary>
        /// Holds a fraction that OverlayConfiguration writes as its percentage divided by 100;
        /// setting it raises no notification.
        /// </summary>
        public double Opacity { get => _opacity; set => _opacity = value; }

        int _order;
        public int Order
        {
            // A non-null workspace order overrides the stored value, so while such a workspace
            // layer is attached, setting Order changes nothing visible.
            get => _workspaceLayer?.Order ?? _order;
            set
            {
                _order = value;
                RaisePropertyChanged(() => Order);
            }
        }

        int _loadCount = 0;

        public int LoadCount
        {
            get { return _loadCount; }
            set
            {
                _loadCount = value;
                // The dependent notifications are posted to the main thread because
                // OverlayConfiguration.Export sets LoadCount around a background task.
                Dispatcher.RequestMainThreadAction(new Action(() =>
                {
                    RaisePropertyChanged(() => IsLoading);
                    RaisePropertyChanged(() => CanBeExported);
                }), true);
            }
        }
        /// <summary>
        /// Exporting is allowed only while no load is in progress and the product itself permits
        /// export.
        /// </summary>
        public bool CanBeExported { get => !IsLoading && Product.CanBeExported; }
        public bool IsLoading { get => LoadCount > 0; }
    }
}
