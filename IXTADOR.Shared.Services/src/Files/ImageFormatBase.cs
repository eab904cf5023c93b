namespace IXTADOR.Shared.Services.Files
{
    /// <summary>
    /// The base C# Imaging Formats.
    /// </summary>
    public enum ImageFormatBase
    {
        /// <summary>
        /// Members have no explicit values, so inserting or reordering them shifts the integer of
        /// every later member.
        /// </summary>
        MemoryBmp,
        Bmp,
        Emf,
        Wmf,
        Gif,
        Jpeg,
        Png,
        /// <summary>
        /// PngWithNoRotation and TiffMitatix are separate members, so a switch over this enum
        /// must handle them apart from Png and Tiff.
        /// </summary>
        PngWithNoRotation,
        Tiff,
        TiffMitatix,
        Exif,
        Icon
    }   
}
