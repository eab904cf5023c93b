/*
 * Hyperspectral chart series extended with an identifier, a selection flag, a hidden flag and a
 * products flag. Each setter returns early when the value is unchanged, so change notifications
 * fire only on real changes. Properties derived from others, NiceName and WarningText, are
 * notified from the setters they depend on.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral;
using IXTADOR.Shared.Services.SpectralOperations;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels
{
    public class ProjectHyperspectralSeries : HyperspectralSeries
    {
        private HyperspectralSeriesIdentifier _identifier;

        private bool _isSelected;

        private bool _isHidden;

        private EventHandler<bool> _selectedChangedCallback;

        /// <summary>
        /// The base constructor receives identifier.Sensor. Assigning Identifier then runs its
        /// setter, so notifications can fire during construction.
        /// </summary>
        public ProjectHyperspectralSeries(HyperspectralData hyperspectralData, string title,
            HyperspectralSeriesIdentifier identifier)
            : base(hyperspectralData, title, identifier.Sensor)
        {
            Identifier = identifier;
        }

        public HyperspectralSeriesIdentifier Identifier
        {
            get { return _identifier; }
            set
            {
                if (_identifier == value)
                    return;
                _identifier = value;
                // Update the NiceName description when we get a new identifier
                NotifyPropertyChanged("NiceName");
                NotifyPropertyChanged("Identifier");
            }
        }

        /// <summary>
        /// With a mineral set, NiceName joins mineral and title: Mineral "Quartz" and Title "Core
        /// A" give "Quartz: Core A". Without a mineral, the base name is used.
        /// </summary>
        public override string NiceName
        {
            get
            {
                if (Identifier.Mineral != null)
                {
                    return $"{Identifier.Mineral}: {Identifier.Title}";
                }
                return base.NiceName;
            }
        }

        public override bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
                // Runs after the property notification and passes the new selection state. A null
                // callback is skipped.
                SelectedChangedCallback?.Invoke(this, _isSelected);
            }
        }

        public bool IsHidden
        {
            get { return _isHidden; }
            set
            {
                if (_isHidden == value) return;
                _isHidden = value;
                NotifyPropertyChanged("IsHidden");
            }
        }

        public EventHandler<bool> SelectedChangedCallback
        {
            get { return _selectedChangedCallback; }
            set
            {
                // Equals compares delegates by target and method, so assigning an equivalent
                // handler again raises no notification.
                if (Equals(_selectedChangedCallback, value)) return;
                _selectedChangedCallback = value;
                NotifyPropertyChanged(nameof(SelectedChangedCallback));
            }
        }

        private bool _hasProducts;
        public bool HasProducts
        {
            get { return _hasProducts; }
            set
            {
                if (_hasProducts == value)
                    return;
                _hasProducts = value;
                // WarningText is computed from HasProducts, so it must be re-announced whenever
                // HasProducts changes.
                NotifyPropertyChanged("WarningText");
                NotifyPropertyChanged("HasProducts");
            }
        }

        public string WarningText
        {
            // ReSharper disable once ConvertIfStatementToReturnStatement
            get
            {
                // ReSharper disable once ConvertIfStatementToSwitchStatement
                if (HasProducts) return "Has Map";
                return null;
            }
        }
    }
}
