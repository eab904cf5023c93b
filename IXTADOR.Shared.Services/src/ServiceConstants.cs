/*
 * Shared constants for service calls: a global file group id, a sentinel depth, an HTTP header
 * name and two enums. Display descriptions give the mineral legend entries their labels.
 */
using System.ComponentModel.DataAnnotations;

namespace IXTADOR.Shared.Services
{
    public static class ServiceConstants
    {
        public const int GlobalFileGroupId = 0;
        /// <summary>
        /// Sentinel depth of -1; compare against this constant, not against zero.
        /// </summary>
        public const int InvalidDepth = -1;
        /// <summary>
        /// Header name for carrying a modified date on HTTP messages.
        /// </summary>
        public const string DateModifiedHeader = "X-Date-Modified";

        /// <summary>
        /// File type ids of the global spectral libraries.
        /// </summary>
        public enum GlobalLibraryType
        {
            DominantMaterial = 386,
        }

        /// <summary>
        /// Values run from 0 to 10 in order. The Description text, read through DisplayAttribute,
        /// is the label and can differ from the member name, as with the double space in the V1 to
        /// V5 entries.
        /// </summary>
        public enum MineralLegendEnum
        {
            [Display(Description = "Mineral Assemblage")]
            MineralAssemblage = 0,

            [Display(Description = "Borehole Mineral MAP")]
            BoreholeMineralMAP = 1,

            [Display(Description = "BH  Mineral MAP V1")]
            BHMineralMAPV1 = 2,

            [Display(Description = "BH  Mineral MAP V2")]
            BHMineralMAPV2 = 3,

            [Display(Description = "BH  Mineral MAP V3")]
            BHMineralMAPV3 = 4,

            [Display(Description = "BH  Mineral MAP V4")]
            BHMineralMAPV4 = 5,

            [Display(Description = "BH  Mineral MAP V5")]
            BHMineralMAPV5 = 6,

            [Display(Description = "Unmasked Mineral Map JPG")]
            UnmaskedMineralMapJPG = 7,

            [Display(Description = "Dominant Mineral")]
            DominantMineralMap = 8,

            [Display(Description = "Auto Dominant Mineral")]
            AutoDominantMineral = 9,

            [Display(Description = "Unmasked Auto Dominant Mineral")]
            UnmaskedAutoDominantMineral = 10,
        }
    }
}
