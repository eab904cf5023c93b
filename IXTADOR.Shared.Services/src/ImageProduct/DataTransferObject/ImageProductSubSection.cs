/*
 * Describes one image product layer for a sensor and classifies how it should be displayed.
 * Identity rests on UniqueId alone, built from ProductId and the sensor's numeric value, so Equals
 * and GetHashCode treat two instances with the same product and sensor as one item in sets and
 * dictionaries. Type is either set explicitly or derived on each read. The derivation checks the
 * layer name, the section name, the HasMineralLegend flag and then two fixed product-ID lists, in
 * that order.
 */
using System;
using System.Linq;

namespace IXTADOR.Shared.Services.ImageProduct.DataTransferObject
{
    public class ImageProductSubSection
    {
        /// <summary>
        /// Format: ProductId_Sensor eg: 5_0
        /// </summary>
        public string UniqueId => $"{ProductId}_{(int)Sensor}";
        public bool CanBeExported { get; set; }
        public string ProductId { get; set; }
        public string HdProductId { get; set; }
        public string Name { get; set; }
        public int DisplayOrder { get; set; }
        public bool IsBackground { get; set; }
        public string SensorName { get; set; }
        public string SectionName { get; set; }
        public string AliasName { get; set; }
        public string Description { get; set; }
        public string InfoUrl { get; set; }
        public bool AdvancedUser { get; set; }

        /// <summary>
        /// True only for IDs in the SOM list; unlike Type, it ignores the section name and
        /// HasMineralLegend.
        /// </summary>
        public bool UseHeatMapEstimatedRoundedValue
        {
            get
            {
                return IsSOMImage(ProductId);
            }
        }
        /// <summary>
        /// Nullable to avoid deserialization confusion with default newtonsoft behaviour (ie defaults to false when prop is missing from JSON)
        /// </summary>
        public bool? HasMineralLegend { get; set; }

        private ProductType _type;

        /// <summary>
        /// Once Type is assigned this flag stays true, so the derivation rules are never consulted
        /// again for this instance.
        /// </summary>
        private bool _productTypeSet;

        public ProductType Type
        {
            get
            {
                if (_productTypeSet) { return _type; }

                // Derivation order matters: an ID such as "1449" is in both the SOM and
                // mineral-map lists, and because the SOM check runs first such IDs become HeatMap.
                // Name and SectionName must be non-null here, since both helpers call string
                // methods on them.
                if (IsMineralLegendLayer(Name))
                {
                    return ProductType.MineralLegend;
                }

                if (IsHeatMap(SectionName))
                {
                    return ProductType.HeatMap;
                }

                // Only an explicit true counts; false and null both fall through to the ID lists,
                // so false does not force Image.
                if (HasMineralLegend == true)
                {
                    return ProductType.MineralLegend;
                }

                if (IsSOMImage(ProductId))
                {
                    return ProductType.HeatMap;
                }

                if (IsMineralMapImage(ProductId))
                {
                    return ProductType.MineralLegend;
                }

                // Fallback when no rule matches, including a ProductId that is null or in neither
                // list.
                return ProductType.Image;
            }
            set
            {
                _type = value;
                _productTypeSet = true;
            }
        }

        public Sensor Sensor { get; set; }

        /// <summary>
        /// Anything that is not an ImageProductSubSection, null included, is unequal; otherwise
        /// only UniqueId is compared, so Name, Type and the other fields are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            var imageObj = obj as ImageProductSubSection;
            if (imageObj == null)
                return false;

            return imageObj.UniqueId == UniqueId;
        }

        /// <summary>
        /// Kept consistent with Equals by hashing the same UniqueId string.
        /// </summary>
        public override int GetHashCode()
        {
            return UniqueId.GetHashCode();
        }

        /// <summary>
        /// Only spaces are stripped before an exact, case-sensitive comparison with the enum member
        /// names; for example, "Dominant Mineral Map" becomes "DominantMineralMap" and matches,
        /// while "dominant mineral map" does not.
        /// </summary>
        private static bool IsMineralLegendLayer(string layerName)
        {
            var removedspace = layerName.Replace(" ", "");
            if (removedspace.Equals(ServiceConstants.MineralLegendEnum.BHMineralMAPV1.ToString()))
                return true;

            if (removedspace.Equals(ServiceConstants.MineralLegendEnum.BHMineralMAPV2.ToString()))
                return true;

            if (removedspace.Equals(ServiceConstants.MineralLegendEnum.BHMineralMAPV3.ToString()))
                return true;

            if (removedspace.Equals(ServiceConstants.MineralLegendEnum.BHMineralMAPV4.ToString()))
                return true;

            if (removedspace.Equals(ServiceConstants.MineralLegendEnum.BHMineralMAPV5.ToString()))
                return true;

            if (removedspace.Equals(ServiceConstants.MineralLegendEnum.BoreholeMineralMAP.ToString()))
                return true;

            if (removedspace.Equals(ServiceConstants.MineralLegendEnum.MineralAssemblage.ToString()))
                return true;

            if (removedspace.Equals(ServiceConstants.MineralLegendEnum.UnmaskedMineralMapJPG.ToString()))
                return true;

            if (removedspace.Equals(ServiceConstants.MineralLegendEnum.DominantMineralMap.ToString()))
                return true;

            if (removedspace.Equals(ServiceConstants.MineralLegendEnum.AutoDominantMineral.ToString()))
                return true;

            if (removedspace.Equals(ServiceConstants.MineralLegendEnum.UnmaskedAutoDominantMineral.ToString()))
                return true;

            return false;
        }

        /// <summary>
        /// The "Feature Extractions" test ignores case but the suffix test does not, so "Spectral
        /// Indices" matches and "spectral indices" does not. A null sectionName fails the first
        /// test and then throws in EndsWith.
        /// </summary>
        private static bool IsHeatMap(string sectionName)
        {
            return "Feature Extractions".Equals(sectionName, StringComparison.OrdinalIgnoreCase) || sectionName.EndsWith(" Indices");
        }

        /// <summary>
        /// Public form of the ID check on this instance's ProductId; it skips the name, section and
        /// SOM rules that Type applies first.
        /// </summary>
        public bool IsMineralMapImage()
        {
            return IsMineralMapImage(ProductId);
        }

        /// <summary>
        /// Matches the exact ProductId string, so formatting such as leading zeros or spaces
        /// prevents a match.
        /// </summary>
        private static bool IsMineralMapImage(string productId)
        {
            switch (productId)
            {
                case "267":
                case "337":
                case "407":
                case "335":
                case "355":
                case "385":
                case "401":
                case "404":
                case "410":
                case "413":
                case "1323":
                case "1393":
                case "1463":
                case "1330":
                case "1400":
                case "1470":
                case "1337":
                case "1407":
                case "1477":
                case "1334":
                case "1414":
                case "1484":
                case "1351":
                case "1421":
                case "1491":
                case "1358":
                case "1428":
                case "1498":
                case "1365":
                case "1435":
                case "1505":
                case "1372":
                case "1442":
                case "1512":
                case "1379":
                case "1449":
                case "1519":
                case "1386":
                case "1456":
                case "1526":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Shared by Type and UseHeatMapEstimatedRoundedValue; it uses an exact string match, as
        /// the mineral-map list does.
        /// </summary>
        private static bool IsSOMImage(string productId)
        {
            switch (productId)
            {
                case "78":
                case "287":
                case "397":
                case "388":
                case "391":
                case "394":
                case "1449":
                case "1509":
                case "1369":
                case "1439":
                case "1453":
                case "1463":
                case "1383":
                case "1456":
                case "1376":
                case "1446":
                case "1460":
                case "1470":
                case "1390":
                case "1467":
                case "1477":
                case "1327":
                case "1397":
                case "1474":
                case "1484":
                case "1334":
                case "1404":
                case "1481":
                case "1491":
                case "1341":
                case "1411":
                case "1488":
                case "1498":
                case "1348":
                case "1418":
                case "1495":
                case "1505":
                case "1355":
                case "1425":
                case "1502":
                case "1362":
                case "1432":
                    return true;
                default:
                    return false;
            }
        }
    }
}
