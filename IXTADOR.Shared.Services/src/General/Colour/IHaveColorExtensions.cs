/*
 * Extension methods that compare, measure, blend and convert colours seen through IHaveColour.
 * Distances are plain Euclidean over the raw R, G, B values, and ClosestColour and FurthestColour
 * choose by that measure. OverlayBlend mixes two colours linearly by opacity, and ToHex and
 * HexToColour convert to and from hex text. Every method here that builds a colour returns a new
 * HaveColour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.General.Interfaces;

namespace IXTADOR.Shared.Services.General.Colour
{
    public static class IHaveColorExtensions
    {
        /// <summary>
        /// Overwrites R, G and B in place with no range checks.
        /// </summary>
        public static void SetRGBA(this HaveColour colour, int r, int g, int b)
        {
            colour.R = r;
            colour.G = g;
            colour.B = b;
        }

        /// <summary>
        /// Two nulls count as equal.
        /// </summary>
        public static bool IsEqualTo(this IHaveColour colour, IHaveColour otherColour)
        {
            if (colour == null
                && otherColour == null)
            {
                return true;
            }

            // If only one of the two is null, they are not equal.
            if (colour == null
                || otherColour == null)
            {
                return false;
            }

            // Beyond the channels, both sides must give the same string from GetPropertyValue for
            // Title, so same-coloured objects with different titles compare unequal.
            return colour.R == otherColour.R
            && colour.G == otherColour.G
            && colour.B == otherColour.B
            && colour.GetPropertyValue<string>("Title") == otherColour.GetPropertyValue<string>("Title");

        }

        /// <summary>
        /// Exact match only: 0, 0, 0 passes and 1, 0, 0 does not; null gives false.
        /// </summary>
        public static bool IsBlack(this IHaveColour colour)
        {
            if (colour == null)
            {
                return false;
            }

            return colour.R == 0
            && colour.G == 0
            && colour.B == 0;
        }

        /// <summary>
        /// Exactly 128 in each channel; 127, 127, 127 fails this test.
        /// </summary>
        public static bool IsGrey(this IHaveColour colour)
        {
            if (colour == null)
            {
                return false;
            }

            return colour.R == 128
            && colour.G == 128
            && colour.B == 128;
        }

        /*
         * Returns the closer of the two colours.
         * Uses simple distance between without accounting for hue.
         */
        public static T ClosestColour<T>(this IHaveColour colour, T colour1, T colour2) where T : IHaveColour
        {
            // Ties go to colour2 because the comparison is strict: from 0, 0, 0 the colours 10, 0,
            // 0 and 0, 10, 0 are both 10 away, and the second is returned.
            if (colour == null)
            {
                return default(T);
            }

            // When T is a value type such as SimpleColour, these null tests are never true.
            if (colour1 == null
                && colour2 == null)
            {
                return default(T);
            }

            if (colour1 == null)
            {
                return colour2;
            }
            
            if(colour2 == null)
            { 
                return colour1;
            }

            var distanceTo1 = colour.DistanceTo(colour1);
            var distanceTo2 = colour.DistanceTo(colour2);

            return distanceTo1 < distanceTo2
                ? colour1
                : colour2;
        }

        /// <summary>
        /// A null base or null sequence gives default(T); otherwise MinBy keys each element by its
        /// Euclidean distance from the base.
        /// </summary>
        public static T ClosestColour<T>(this IHaveColour colour, IEnumerable<T> colours) where T : IHaveColour
        {
            if (colour == null)
            {
                return default(T);
            }

            if (colours == null)
            {
                return default(T);
            }

            return colours.MinBy(x => colour.DistanceTo(x));
        }

        /// <summary>
        /// Mirror of the two-colour ClosestColour with &gt; instead of &lt;, so ties again return
        /// colour2.
        /// </summary>
        public static T FurthestColour<T>(this IHaveColour colour, T colour1, T colour2) where T : IHaveColour
        {
            if (colour == null)
            {
                return default(T); 
            }

            if (colour1 == null
                && colour2 == null)
            {
                return default(T);
            }

            if (colour1 == null)
            {
                return colour2;
            }

            if (colour2 == null)
            {
                return colour1;
            }

            var distanceTo1 = colour.DistanceTo(colour1);
            var distanceTo2 = colour.DistanceTo(colour2);

            return distanceTo1 > distanceTo2
                ? colour1
                : colour2;
        }

        /// <summary>
        /// No null checks, so a null argument throws. Example: 10, 20, 30 to 13, 24, 30 gives √(9 +
        /// 16) = 5.
        /// </summary>
        public static double DistanceTo(this IHaveColour colour, IHaveColour otherColour)
        {
            return Math.Sqrt(Math.Pow(colour.R - otherColour.R, 2)
            + Math.Pow(colour.G - otherColour.G, 2)
            + Math.Pow(colour.B - otherColour.B, 2));
        }

        /// <summary>
        /// Same ordering as DistanceTo without the square root, so it suits threshold tests such as
        /// against HaveColour.CloseColourSquared; the example above gives 25.
        /// </summary>
        public static double DistanceToSquared(this IHaveColour colour, IHaveColour otherColour)
        {
            return Math.Pow(colour.R - otherColour.R, 2)
                 + Math.Pow(colour.G - otherColour.G, 2)
                 + Math.Pow(colour.B - otherColour.B, 2);
        }


        /*
         * Apply newColour to an existing colour.
         * Opacity describes how much of the colour will be blended. (from 0-1) 
         */
        public static IHaveColour OverlayBlend(this IHaveColour baseLayer, IHaveColour topLayer, double opacity)
        {
            // Opacity is clamped to 0..1: 0 keeps the base channels, 1 takes the top layer's.
            if (opacity < 0)
            {
                opacity = 0;
            }

            if (opacity > 1)
            {
                opacity = 1;
            }

            // Channels are scaled to 0..1 before mixing and multiplied back by 255 afterwards.
            double backCol1 = (baseLayer.R) / 255d;
            double backCol2 = (baseLayer.G) / 255d;
            double backCol3 = (baseLayer.B) / 255d;

            double frontCol1 = (topLayer.R) / 255d;
            double frontCol2 = (topLayer.G) / 255d;
            double frontCol3 = (topLayer.B) / 255d;

            // Each channel is opacity·top + (1 − opacity)·base; a top of 255 over a base of 0 at
            // 0.5 gives 0.5, which becomes 127.5.
            double fusionCol1 = (opacity * frontCol1) + ((1 - opacity) * backCol1);
            double fusionCol2 = (opacity * frontCol2) + ((1 - opacity) * backCol2);
            double fusionCol3 = (opacity * frontCol3) + ((1 - opacity) * backCol3);

            // The byte casts drop the fraction, so 127.5 becomes 127.
            return new HaveColour
            {
                R = (byte) (fusionCol1 * 255),
                G = (byte) (fusionCol2 * 255),
                B = (byte) (fusionCol3 * 255)
            };
        }

        /// <summary>
        /// Null gives the text Unknown; colours that implement IHasTitle show their Title, others
        /// their hex code.
        /// </summary>
        public static string GetHexTitle(this IHaveColour colour)
        {
            if (colour == null)
            {
                return "Unknown";
            }

            return colour is IHasTitle
                ? ((IHasTitle)colour).Title
                : colour.ToHex();
        }

        public static string ToHex(this IHaveColour colour)
        {
            // Two upper-case hex digits per channel: 173, 216, 230 gives #ADD8E6.
            return $"#{colour.R:X2}{colour.G:X2}{colour.B:X2}";
        }

        /// <summary>
        /// Wrong length or non-hex characters give null instead of an exception; a null string
        /// throws at StartsWith, as nothing checks it first.
        /// </summary>
        public static IHaveColour HexToColour(this string hex)
        {
            // Only one leading # is removed, so ##FFF stays four characters long and is rejected.
            if (hex.StartsWith("#"))
            {
                hex = hex.Substring(1);
            }

            if (hex.Length != 6
                && hex.Length != 3)
            {
                return null;
            }

            const string pattern = @"^[0-9A-Fa-f]+$";

            // Checked before parsing, so Convert.ToByte never meets a non-hex character.
            if (!Regex.IsMatch(hex, pattern))
            {
                return null;
            }

            if (hex.Length == 6)
            {
                return new HaveColour
                {
                    R = Convert.ToByte(hex.Substring(0, 2), 16),
                    G = Convert.ToByte(hex.Substring(2, 2), 16),
                    B = Convert.ToByte(hex.Substring(4, 2), 16)
                };
            }

            // Short form: multiplying a digit by 17 repeats it, so A becomes 0xAA = 170 and A0F
            // gives 170, 0, 255.
            return new HaveColour
            {
                R = Convert.ToByte(hex.Substring(0, 1), 16) * 17,
                G = Convert.ToByte(hex.Substring(1, 1), 16) * 17,
                B = Convert.ToByte(hex.Substring(2, 1), 16) * 17
            };
        }
    }
}
