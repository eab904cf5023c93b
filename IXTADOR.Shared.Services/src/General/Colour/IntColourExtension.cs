/*
 * Converts between colours and integers with red in the lowest byte, then green, then blue;
 * AsColour and AsInt undo each other for channels in 0–255.
 */
using System;

namespace IXTADOR.Shared.Services.General.Colour
{
    public static class IntColourExtension
    {
        /*
         * Based off of Win32api.GetRValue
         * Gets colour based off of 0bgr, not argb
         * (0)(b)(g)(r)
         * 
         * Like in excel
         */
        public static IHaveColour AsColour(this int rgbColourInt)
        {
            // GetBytes follows the machine's byte order; reversing on big-endian machines puts the
            // least significant byte at index 0 everywhere.
            var fromRGBInt = BitConverter.GetBytes(rgbColourInt);

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(fromRGBInt);
            }

            // The top byte is ignored; 0x0080FF gives R 255, G 128, B 0, and AsInt packs those
            // back into 0x0080FF.
            var r = fromRGBInt[0];
            var g = fromRGBInt[1];
            var b = fromRGBInt[2];

            return new HaveColour
            {
                R = r,
                G = g,
                B = b
            };
        }

        public static int AsInt(this IHaveColour colour)
        {
            return colour.B << 16 | colour.G << 8 | colour.R;
        }
    }
}
