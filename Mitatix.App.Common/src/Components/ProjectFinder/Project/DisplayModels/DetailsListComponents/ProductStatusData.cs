/*
 * Shows how many classification products a borehole has produced against a maximum product list
 * supplied from outside, and warns when any produced product is out of date. Update copies the
 * borehole's product states into Products, whose setter announces the count, sort key, sensor list
 * and warning values. MaxProducts plays the same role for the denominator side. Here the
 * newer-than state comes from each product's own out-of-date flag rather than from the base
 * dependency, which is only stored and announced. OnResume simply reruns Update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.General;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.UserControls.Interfaces.Dependencies;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.DetailsListComponents
{
    public class ProductStatusData : IFractionData, INotifyPropertyChanged, ISensorComponent, INewerDependencyNotifier, INewerDependencyWarning
    {

        private CaptureDates captureDates;
        public event PropertyChangedEventHandler PropertyChanged;

        public int Numerator => ProductGeneratedCount;

        public int? Denominator
        {
            get
            {
                return SensorCount <= 0 ? (int?)null : SensorCount;
            }
        }

        public CaptureDates CaptureDates
        {
            get
            {
                return captureDates;
            }
            set
            {
                if (object.Equals(captureDates, value))
                {
                    return;
                }
                captureDates = value;
                OnPropertyChanged(nameof(CaptureDates));
            }
        }

        /// <summary>
        /// Starts empty so the counts and IsBaseNewer can be read before the first Update.
        /// </summary>
        private List<ClassificationProductStatus> products = new List<ClassificationProductStatus>();

        public string Name { get; } = "Product Status";

        public ProductStatusData(BoreholeState borehole)
        {
            // Products stays empty until Update or OnResume runs, since the constructor only
            // stores the borehole.
            Borehole = borehole;
        }

        private BoreholeState borehole;
        public BoreholeState Borehole
        {
            get
            {
                return borehole;
            }
            set
            {
                if (object.Equals(borehole, value))
                {
                    return;
                }
                borehole = value;
                OnPropertyChanged(nameof(Borehole));
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnResume()
        {
            Update();
        }

        public void Update()
        {
            // A missing spectral classification gives a fresh empty list, so the setter's
            // reference check passes and all the dependent notices fire.
            Products = Borehole.SpectralClassification?.ProductState.Object ?? new List<ClassificationProductStatus>();
            OnPropertyChanged(nameof(Numerator));
        }

        private List<ClassificationProductStatus> maxProducts;

        /// <summary>
        /// Holds the full set of expected products. It feeds AllSensors and through it SensorCount,
        /// Denominator, ProductGenerated and SortBy, which is why all of these are announced here.
        /// </summary>
        public List<ClassificationProductStatus> MaxProducts
        {
            get
            {
                return maxProducts;
            }
            set
            {
                if (object.Equals(maxProducts, value))
                {
                    return;
                }
                maxProducts = value;
                OnPropertyChanged(nameof(AllSensors));
                OnPropertyChanged(nameof(SensorCount));
                OnPropertyChanged(nameof(Denominator));
                OnPropertyChanged(nameof(ProductGenerated));
                OnPropertyChanged(nameof(SortBy));
                OnPropertyChanged(nameof(MaxProducts));
            }
        }

        public List<ClassificationProductStatus> Products
        {
            get
            {
                return products;
            }
            set
            {
                if (object.Equals(products, value))
                {
                    return;
                }
                products = value;
                OnPropertyChanged(nameof(ProductGeneratedCount));
                OnPropertyChanged(nameof(Numerator));
                OnPropertyChanged(nameof(ProductGenerated));
                OnPropertyChanged(nameof(SortBy));
                OnPropertyChanged(nameof(Sensors));
                OnPropertyChanged(nameof(IsBaseNewer));
                OnPropertyChanged(nameof(NewerDependencyWarning));
                OnPropertyChanged(nameof(Products));
            }
        }

        public int ProductGeneratedCount => Products?.Count() ?? 0;

        /// <summary>
        /// True only when expected products exist and the generated count reaches them: 2 products
        /// against 2 expected is true, 1 against 2 is false, and any count against 0 is false.
        /// </summary>
        public bool ProductGenerated=> SensorCount > 0 && ProductGeneratedCount >= SensorCount;

        public IEnumerable<ISensorTitle> AllSensors => MaxProducts;

        public IEnumerable<ISensorTitle> Sensors => Products;

        /// <summary>
        /// Null entries in MaxProducts are skipped, so the denominator counts only real products.
        /// </summary>
        public int SensorCount => AllSensors?.Count(x => x != null) ?? 0;

        /// <summary>
        /// A float ratio when expected products exist (1 of 4 gives 0.25); otherwise the int count
        /// itself.
        /// </summary>
        public object SortBy => SensorCount > 0 ? (float)ProductGeneratedCount / SensorCount : ProductGeneratedCount;


        private InterpretationCompletedData baseDependency;

        public InterpretationCompletedData BaseDependency
        {
            get
            {
                return baseDependency;
            }
            set
            {
                if (object.Equals(baseDependency, value))
                {
                    return;
                }
                baseDependency = value;
                OnPropertyChanged("Mitatix.App.Common.UserControls.Interfaces.Dependencies.IDependent.BaseDependency");
                OnPropertyChanged(nameof(BaseDependency));
            }
        }

        IBaseDependency IDependent.BaseDependency => BaseDependency;

        /// <summary>
        /// A product counts as out of date only when its flag is set and true; an unset flag is
        /// treated as current.
        /// </summary>
        public bool IsBaseNewer=> Products.Any(p => p.IsOutOfDate.HasValue && p.IsOutOfDate.Value);

        /// <summary>
        /// Null when nothing is out of date. Otherwise the message has a header line, one line per
        /// stale product naming its sensor and group, an optional indented reason line, and a
        /// closing request.
        /// </summary>
        public string NewerDependencyWarning
        {
            get
            {
                if (!IsBaseNewer)
                    return null;

                var outOfDateProducts = Products
                    .Where(p => p.IsOutOfDate.GetValueOrDefault())
                    .ToList();

                if (!outOfDateProducts.Any())
                    return "There are products that are out of date. Please update them to ensure the latest data is used.";

                var warningMessage = "The following products are out of date and need to be updated:";
                
                foreach (var product in outOfDateProducts)
                {
                    // Missing titles fall back to placeholders, so a product with no sensor title
                    // and no group renders as " - Unknown Sensor (Unknown Group)".
                    var sensorName = product.SensorTitle ?? "Unknown Sensor";
                    var groupName = product.ClassificationGroup?.GROUPTITLE ?? "Unknown Group";
                    warningMessage += $"{Environment.NewLine} - {sensorName} ({groupName})";
                    
                    // A reason line is added only when a non-empty reason exists, so products
                    // without recorded changes get just their name line.
                    if (product.Changes != null && !string.IsNullOrEmpty(product.Changes.Reason))
                    {
                        warningMessage += $"{Environment.NewLine}   • {product.Changes.Reason}";
                    }
                }
                
                warningMessage += $"{Environment.NewLine}Please update these products to ensure the latest data is used.";
                return warningMessage;
            }
        }
    }
}
