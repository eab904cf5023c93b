using System.ComponentModel.DataAnnotations;

namespace IXTADOR.Shared.Services
{
    /// <summary>
    /// The sensor (camera or instrument) a product was captured with. The numbers travel to and from
    /// the services (URLs, JSON, ids), and 0..16 index the rows of SensorExtensions.SensorWaveLengths,
    /// so they must stay as they are. 10, 15 and 16 are the photo sensors (see SensorGroupsResolver).
    /// Display gives the title (Name) and the text a service may send for the sensor (Description).
    /// </summary>
    public enum Sensor
    {
        None = 0,
        [Display(Name = "PXS", Description = "PXS")]
        Pxs = 1,
        [Display(Name = "SWIR", Description = "SWIR")]
        Swir = 2,
        SpectraCore = 3,
        [Display(Name = "VN-SWIR", Description = "VN-SWIR")]
        Vn_Swir = 4,
        [Display(Name = "MWIR", Description = "MWIR")]
        Mwir = 5,
        [Display(Name = "LWIR", Description = "LWIR")]
        LongwaveInfrared = 6,
        [Display(Name = "LWIR-OWL", Description = "LWIR-OWL")]
        Lwir_Owl = 7,
        Hyperspectral = 8,
        Core = 9,
        RGB = 10,
        [Display(Name = "HyLogger 3", Description = "HyLogger-3")]
        HyLogger3 = 11,
        Photo = 12,
        [Display(Name = "SXS", Description = "SXS")]
        Sxs = 13,
        [Display(Name = "Laboratory Pro", Description = "Laboratory-Pro")]
        LaboratoryPro = 14,
        [Display(Name = "Wet", Description = "Wet")]
        WetCamera = 15,
        [Display(Name = "UV", Description = "UV")]
        UltraViolet = 16,
        [Display(Name = "Thermal Band", Description = "Thermal-Band")]
        ThermalBand = 17,
        Oblique = 18,
        Planar = 19,
        [Display(Name = "Six Colour RGB Left Pos Right", Description = "SixColorRGB-LeftPos-Right")]
        SixColorRgbLeftPosRigt = 20,
        [Display(Name = "Six Colour RGB Left Neg Right", Description = "SixColorRGB-LeftNeg-Right")]
        SixColorRgbLeftNegRigt = 21,
        [Display(Name = "COM Profile", Description = "COM-Profile")]
        ComProfile = 22,
        [Display(Name = "Lithology Data", Description = "Lithology Data")]
        LithologyData = 23,
        [Display(Name = "Manual Import", Description = "Manual Import")]
        ManualImport = 24,
        Both = 25,
        [Display(Name = "Not Available", Description = "N/A")]
        NotAvailable = 26,
        Unknown = 27,
    }
}
