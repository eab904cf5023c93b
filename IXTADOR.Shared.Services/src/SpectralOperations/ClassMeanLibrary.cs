namespace IXTADOR.Shared.Services.SpectralOperations
{
    /// <summary>
    /// Simple class to conveniently wrap an saved class (eg IDL ATAC), with its library (eg USGS)
    /// </summary>
    public class ClassMeanLibrary
    {
        public ClassMeanLibrary(HyperspectralData HyperspectralData, string LibraryTitle)
        {
            this.HyperspectralData = HyperspectralData;
            this.LibraryTitle = LibraryTitle;
        }
        public HyperspectralData HyperspectralData { get; set; }
        public string LibraryTitle { get; set; }

        public virtual string NiceName {
            get {
                // For example "USGS Mineral Library" gives "USGS Mineral"; a title with no spaces
                // is returned whole, and a null LibraryTitle throws.
                var splitTitle = LibraryTitle.Split(' ');
                if (splitTitle.Length > 1)
                    return splitTitle[0] + " " + splitTitle[1];

                return LibraryTitle;
            }
        }
    }
}
