/*
 * Holds box metadata with the image orientation stored as a string, and turns that string into
 * integer degrees.
 */
namespace IXTADOR.Shared.Services.MetaData.DataTransferObject
{
    public class BoxMetaData
    {
        public const string Minus90 = "270";
        public const string Zero = "0";
        public const string Ninety = "90";
        public const string OneEighty = "180";
        public const int DefaultOrientation = -90;
        public string _id { get; set; }
        public string XmlNote { get; set; }
        public string ImageOrientation { get; set; }
        public ImageDimensions ImageDimensions { get; set; }

        /// <summary>
        /// "270" maps to -90, the same value as DefaultOrientation. Any unrecognised string,
        /// including null or "45", also returns -90.
        /// </summary>
        public static int DegreesFromOrientation(string imageOrientation)
        {
            if (imageOrientation == Minus90)
            {
                return DefaultOrientation;
            }
            if (imageOrientation == Zero)
            {
                return 0;
            }
            if (imageOrientation == Ninety)
            {
                return 90;
            }
            if (imageOrientation == OneEighty)
            {
                return 180;
            }
            return DefaultOrientation;
        }
    }
}
