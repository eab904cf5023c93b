/*
 * Lists the levels and variants a SOM result can belong to, with values 0 to 43 assigned by
 * position. Most members carry a Display attribute with only Description set, which serves as the
 * label. The SOM of SOMs, Features and Intensities groups each run V1 to V3 at borehole, project
 * and global scope.
 */
using System.ComponentModel.DataAnnotations;

namespace IXTADOR.Shared.Services.SpectralOperations
{
    /// <summary>
    /// The values are implicit and come from declaration order, so any insertion or reordering
    /// shifts every later stored value. New members must go at the end.
    /// </summary>
    public enum SomLevel
    {
        /// <summary>
        /// BoxLevelSOM is 0 and so the default; by position, ProjectlevelSOM is 2 and RealLevel is
        /// 3.
        /// </summary>
        [Display(Description = "Box SOM")]
        BoxLevelSOM,
        [Display(Description = "Borehole SOM")]
        BoreholeLevelSOM,
        /// <summary>
        /// These two members have no display description.
        /// </summary>
        ProjectlevelSOM,
        RealLevel,
        /// <summary>
        /// The Unmasked pair is 4 and 5; BoxLevelUnmaskedSom ends in Som, not SOM, so
        /// case-sensitive parsing needs that exact spelling.
        /// </summary>
        [Display(Description = "Box Unmasked SOM")]
        BoxLevelUnmaskedSom,
        [Display(Description = "BH Unmasked SOM")]
        BoreholeLevelUnmaskedSOM,
        /// <summary>
        /// The five borehole versions take 6 to 10, and BoxClassImage below is 11 with the label
        /// Box Spectral Data.
        /// </summary>
        [Display(Description = "Borehole SOM V1")]
        BoreholeLevelSOMV1,
        [Display(Description = "Borehole SOM V2")]
        BoreholeLevelSOMV2,
        [Display(Description = "Borehole SOM V3")]
        BoreholeLevelSOMV3,
        [Display(Description = "Borehole SOM V4")]
        BoreholeLevelSOMV4,
        [Display(Description = "Borehole SOM V5")]
        BoreholeLevelSOMV5,
        [Display(Description = "Box Spectral Data")]
        BoxClassImage,

        //START - SOM ofSOM
        [Display(Description = "BH SOM of SOMs")]
        BHSOSOV1,
        /// <summary>
        /// The SOM of SOMs block runs from BHSOSOV1 at 12 to GlobalSOSOV3 at 20; each V1 label
        /// omits the version, so BHSOSOV1 shows as BH SOM of SOMs.
        /// </summary>
        [Display(Description = "BH SOM of SOMs V2")]
        BHSOSOV2,
        [Display(Description = "BH SOM of SOMs V3")]
        BHSOSOV3,
        [Display(Description = "Project SOM of SOMs")]
        ProjectSOSOV1,
        [Display(Description = "Project SOM of SOMs V2")]
        ProjectSOSOV2,
        [Display(Description = "Project SOM of SOMs V3")]
        ProjectSOSOV3,
        [Display(Description = "Global SOM of SOMs")]
        GlobalSOSOV1,
        [Display(Description = "Global SOM of SOMs V2")]
        GlobalSOSOV2,
        [Display(Description = "Global SOM of SOMs V3")]
        GlobalSOSOV3,
        //END- SOM ofSOM

        //START - SOM of Features
        [Display(Description = "BH SOM of Features")]
        BHSOFEV1,
        /// <summary>
        /// The SOM of Features block runs from BHSOFEV1 at 21 to GlobalSOFEV3 at 29, with three
        /// versions for each scope.
        /// </summary>
        [Display(Description = "BH SOM of Features V2")]
        BHSOFEV2,
        [Display(Description = "BH SOM of Features V3")]
        BHSOFEV3,
        [Display(Description = "Project SOM of Features")]
        ProjectSOFEV1,
        [Display(Description = "Project SOM of Features V2")]
        ProjectSOFEV2,
        [Display(Description = "Project SOM of Features V3")]
        ProjectSOFEV3,
        [Display(Description = "Global SOM of Features")]
        GlobalSOFEV1,
        [Display(Description = "Global SOM of Features V2")]
        GlobalSOFEV2,
        [Display(Description = "Global SOM of Features V3")]
        GlobalSOFEV3,
        //END - SOM of Features

        //START - SOM of Intensities
        [Display(Description = "BH SOM of Intensities")]
        BHSOMIV1,
        /// <summary>
        /// The SOM of Intensities block runs from BHSOMIV1 at 30 to GlobalSOMIV3 at 38.
        /// </summary>
        [Display(Description = "BH SOM of Intensities V2")]
        BHSOMIV2,
        [Display(Description = "BH SOM of Intensities V3")]
        BHSOMIV3,
        [Display(Description = "Project SOM of Intensities")]
        ProjectSOMIV1,
        [Display(Description = "Project SOM of Intensities V2")]
        ProjectSOMIV2,
        [Display(Description = "Project SOM of Intensities V3")]
        ProjectSOMIV3,
        [Display(Description = "Global SOM of Intensities")]
        GlobalSOMIV1,
        [Display(Description = "Global SOM of Intensities V2")]
        GlobalSOMIV2,
        [Display(Description = "Global SOM of Intensities V3")]
        GlobalSOMIV3,
        //END - SOM of Intensities

        //START - BH Domain
        [Display(Description = "BH Domain")]
        BHDomainV1,
        /// <summary>
        /// BHDomainV1 to V3 are 39 to 41, and Combined follows at 42.
        /// </summary>
        [Display(Description = "BH Domain V2")]
        BHDomainV2,
        [Display(Description = "BH Domain V3")]
        BHDomainV3,
        //END- BH Domain

        [Display(Description = "Combined")]
        Combined,
        /// <summary>
        /// RoiClass is the last member at 43, so an appended member gets 44 without shifting any
        /// stored value.
        /// </summary>
        [Display(Description = "ROI Class")]
        RoiClass,
    }
}
