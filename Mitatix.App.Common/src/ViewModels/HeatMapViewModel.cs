/*
 * Drives a heat-map legend: on app-state updates it resolves a colour range for the chosen product
 * and sensor and fills Colours from a rainbow spectrum, and on cursor messages it highlights the
 * legend colour under the cursor and works out an estimated value. Init must supply the sensor and
 * product id before state arrives, since both the range lookup and cursor matching filter on them.
 * Once a range is found, the fields _range, _startRangeNumber and _endRangeNumber are read by the
 * cursor handler. Layer-export messages raise a print interaction whose callback clears highlights
 * and writes the legend to a file.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.ObjectModel;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.MvxMessages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Image;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.ViewModels
{
    public class HeatMapViewModel : MvxComponent<AppState>
    {
        private readonly IMvxMessenger _messenger;
        private MvxSubscriptionToken _subscription;
        private IXTADOR.Shared.Services.Sensor _sensor;
        private string _productId;
        private string _estimatedValue;
        public LoaderViewModel Loader { get; }
        /// <summary>
        /// Set once by Update and never cleared here, so it also acts as the "legend already built"
        /// flag checked at the top of Update and in OnExportLayer.
        /// </summary>
        private ColourRange _range;
        /// <summary>
        /// Parsed bounds of a numeric range, used by HandleCursorUpdate to map a colour's position
        /// to a value.
        /// </summary>
        private double _startRangeNumber;
        private double _endRangeNumber;


        public HeatMapViewModel(IMvxMessenger messenger, IStore<AppState> store, IPrintView printView) : base(store)
        {
            _messenger = messenger;
            // Retry is disabled, so a failed legend only shows Loader.ErrorMessage.
            Loader = new LoaderViewModel(null)
            {
                CanRetry = false
            };

            // This subscription is made once, in the constructor, and so stays active while
            // paused; the cursor subscription instead follows the OnPause and OnResume cycle.
            _exportLayerSubscriptionToken = messenger.SubscribeOnMainThread<LayerExported>(OnExportLayer);

            _printView = printView;
        }

        public void Init(Sensor sensor, string productId)
        {
            _sensor = sensor;
            _productId = productId;
        }

        public override void OnPause()
        {
            base.OnPause();
            // Dropping the token ends delivery of cursor coordinates until OnResume subscribes
            // again.
            _subscription = null;
        }

        public override void OnResume()
        {
            base.OnResume();
            _subscription = _messenger.Subscribe<TrayViewCursorCoordinate>(HandleCursorUpdate);
        }


        protected override void Update(AppState state)
        {
            if (_range != null)
            {
                return; // The purpose of this is to prevent unnecessary looping when state changes, which is common as the coordinate and progress continues to update
            }
            var borehole = state.GetBoreholeState(state.NavigationState.BoreholeId);

            if (borehole == null)
            {
                return;
            }
            // The spinner shows only while the borehole has no colour ranges yet and a fetch is
            // running; if ranges already exist, the code below uses them even during a fetch.
            Loader.IsLoading =
                !borehole.ColorRanges.Any()&&
                borehole.IsFetching;

            if (Loader.IsLoading)
            {
                return;
            }

            if (!borehole.HasData)
            {
                return;
            }


            try
            {
                // Flattens every sensor's sections into subsections and takes the first with the
                // requested product id; if none matches, product is null.
                var product = borehole.ImageProducts.Sensors
                    .SelectMany(x => x.Sections)
                    .SelectMany(x => x.SubSections)
                    .FirstOrDefault(x => x.ProductId == _productId);

                // A range with Sensor.None applies to any sensor, so it can match as well as one
                // tied to _sensor.
                var colourRangeGroup = borehole.ColorRanges.Where(obj =>
                    obj.HeatMapProductId == product?.ProductId && (obj.Sensor == Sensor.None || obj.Sensor == _sensor));
                _range = colourRangeGroup.FirstOrDefault(obj =>
                    obj.HeatMapProductId == product?.ProductId && (obj.Sensor == Sensor.None || obj.Sensor == _sensor));
                // If the range is not in the store, create a new range based on the parameters
                if (_range == null)
                {
                    // If product is null this throws, and the catch below turns it into the
                    // loader's error message.
                    if (product.UseHeatMapEstimatedRoundedValue)
                    {
                        _range = new ColourRange();
                        _range.RangeTitle = product?.Name + product.SensorName;
                        _range.IsNumeric = true;
                        _range.StartRange = "1";
                        _range.EndRange = "20";
                        _range.Type = RangeType.Temperature;
                    }
                    else
                    {
                        Loader.ErrorMessage = "The heatmap legend for this product is not available.";
                        return;
                    }
                }

                // Parsed with the invariant culture, so "1.5" reads as one and a half on any
                // device; text that does not parse throws into the catch.
                if (_range.IsNumeric)
                {
                    _startRangeNumber = double.Parse(StartRange, CultureInfo.InvariantCulture);
                    _endRangeNumber = double.Parse(EndRange, CultureInfo.InvariantCulture);
                }

                // The spectrum depends only on the range type, so the legend colours for a given
                // type are fixed; the start and end text only label its ends.
                var spectrum = new RainbowColourSpectrum(_range.Type);

                foreach (var value in spectrum.Colours)
                {
                    Colours.Add(value);
                }
            }
            catch (Exception e)
            {
                Loader.ErrorMessage = e.Message;
                return;
            }
            RaisePropertyChanged(() => Colours);
            RaisePropertyChanged(() => StartRange);
            RaisePropertyChanged(() => EndRange);
        }

        /// <summary>
        /// For each data point on this view's product and sensor, an exact RGB match highlights
        /// that legend entry; otherwise the closest colour is highlighted. The entry's index sets
        /// EstimatedValue by linear interpolation over the range.
        /// </summary>
        private void HandleCursorUpdate(TrayViewCursorCoordinate coordinate)
        {

            var isPreviousLayerDifferentProductFound = false;
            var isCurrentLayerDifferentProductFound = false;
            MyColour closestColour = null;
            foreach (var dataPoint in coordinate.Info.DataPoints)
            {
                if (dataPoint.Layer.Product.Sensor == _sensor && dataPoint.Layer.Product.ProductId == _productId)
                {
                    isPreviousLayerDifferentProductFound = true;
                    var i = 0f;
                    foreach (var colour in Colours)
                    {
                        // A data point without a colour never matches, so every entry drops into
                        // the else branch and is unhighlighted.
                        if (dataPoint.Colour != null && colour.R == dataPoint.Colour.R && colour.G == dataPoint.Colour.G &&
                            colour.B == dataPoint.Colour.B)
                        {
                            // An exact match at index 0 is skipped, so it neither highlights nor
                            // sets a value.
                            if (i > 0)
                            {
                                colour.IsHighlighted = true;
                                isCurrentLayerDifferentProductFound = true;
                                // Example: range 1 to 20 with 20 colours and a match at i = 5
                                // gives 5 / 20 = 0.25, and 1 + 19 × 0.25 = 5.75, shown as "5.75".
                                var percentage = i / Colours.Count;
                                var difference = _endRangeNumber - _startRangeNumber;

                                if (_range.IsNumeric)
                                {
                                    EstimatedValue = (_startRangeNumber + (difference * percentage)).ToString("F2");
                                }
                            }
                        }
                        else
                        {
                            // Closest-colour tracking stops once an exact match has been found for
                            // this data point.
                            if (!isCurrentLayerDifferentProductFound && dataPoint.Colour != null)
                            {
                                closestColour = dataPoint.Colour.ClosestColour(closestColour, colour) as MyColour;
                                var percentage = i / Colours.Count;
                                var difference = _endRangeNumber - _startRangeNumber;

                                if (_range.IsNumeric)
                                {
                                    if (closestColour == colour)
                                    {
                                        EstimatedValue = (_startRangeNumber + (difference * percentage)).ToString("F2");
                                    }
                                }
                            }
                            colour.IsHighlighted = false;
                        }
                        i++;
                    }
                    // The closest entry is highlighted only when no exact match was found and the
                    // point's colour is not black.
                    if (!dataPoint.Colour.IsBlack() && !isCurrentLayerDifferentProductFound && closestColour != null)
                    {
                        closestColour.IsHighlighted = true;
                        isCurrentLayerDifferentProductFound = true;
                    }
                    // Rounds the interpolated text to a whole number, for example "5.75" becomes
                    // "6"; a null EstimatedValue converts to 0 and becomes "0".
                    if (dataPoint.Layer.Product.UseHeatMapEstimatedRoundedValue == true)
                    {
                        EstimatedValue = Math.Round(Convert.ToDouble(EstimatedValue), 0).ToString("F0");
                    }
                }
            }

            // The estimate is cleared only when a matching data point was seen but no legend entry
            // ended up highlighted; otherwise the last value stays.
            if (!(!isCurrentLayerDifferentProductFound && isPreviousLayerDifferentProductFound))
            {
                return;
            }
            EstimatedValue = null;
        }


        public string EstimatedValue
        {
            get { return _estimatedValue; }
            set
            {
                _estimatedValue = value;
                RaisePropertyChanged(() => EstimatedValue);
                RaisePropertyChanged(() => HasEstimatedValue);
            }
        }

        /// <summary>
        /// Driven by the field, so it changes only through the EstimatedValue setter, which raises
        /// its notification.
        /// </summary>
        public bool HasEstimatedValue => _estimatedValue != null;

        public string StartRange => _range?.StartRange;

        public string EndRange => _range?.EndRange;


        public ObservableCollection<MyColour> Colours { get; } = new ObservableCollection<MyColour>();
        public ConfiguredLayer Layer { get; set; }

        private readonly MvxInteraction<PrintCommandParams> _interaction =
            new MvxInteraction<PrintCommandParams>();

        private MvxSubscriptionToken _exportLayerSubscriptionToken;
        private readonly IPrintView _printView;

        public IMvxInteraction<PrintCommandParams> Interaction => _interaction;

        private void OnExportLayer(LayerExported layerToBeExported)
        {
            // Ignored until Update has loaded a range, and only for the layer whose id equals the
            // range's heat-map product id.
            if (_range != null && layerToBeExported.ConfiguredLayer.Id == _range.HeatMapProductId)
            {
                var printCommandParams = new PrintCommandParams
                {
                    PrintCommandCallback = heatMapLegendPrintViewObj =>
                    {
                        if (heatMapLegendPrintViewObj != null)
                        {
                            EstimatedValue = null;
                            foreach (var value in Colours)
                            {
                                value.IsHighlighted = false;
                            }
                            // Example: borehole "BH1" and subsection "Gamma" give
                            // "BH1_Gamma_Legend"; the legend is exported without the cursor
                            // highlight or value.
                            var fileName = layerToBeExported.Borehole.Name + "_" + layerToBeExported.ConfiguredLayer.SubSectionName + "_Legend";
                            _printView.ExportPrintView(heatMapLegendPrintViewObj, layerToBeExported.DestinationPath, fileName);
                        }

                        return;
                    },
                    Layer = layerToBeExported.ConfiguredLayer
                };

                _interaction.Raise(printCommandParams);
            }
        }
    }

    /// <summary>
    /// A legend entry holding fixed RGB values plus a bindable highlight flag toggled by the
    /// heat-map view model.
    /// </summary>
    public class MyColour : MvxViewModel, IHaveColour
    {
        private bool _isHighlighted;
        public int R { get; }
        public int G { get; }
        public int B { get; }

        public MyColour(IHaveColour colour)
        {
            R = colour.R;
            G = colour.G;
            B = colour.B;
        }

        public MyColour(int r, int g, int b)
        {
            R = r;
            G = g;
            B = b;
        }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                // Assigning the same value raises no notification, so HandleCursorUpdate can reset
                // every entry without flooding the view.
                if (_isHighlighted == value)
                {
                    return;
                }
                _isHighlighted = value;
                RaisePropertyChanged(() => IsHighlighted);
                RaisePropertyChanged(() => IsHighlighted);
            }
        }
    }
}
