/*
 * Maps pixel-size statistics, z-score signs and core gain or loss values to display colours. Every
 * colour is a static instance created once and returned by reference. GetStandardDeviationColor
 * picks one step of a 23-step ramp keyed on a rounded value. The other getters choose between two
 * or three fixed colours by sign, or return a single warning colour. The class holds no instance
 * state, so its methods can be called in any order.
 */
using IXTADOR.Shared.Services.General.Colour;
using Mitatix.App.Common.ViewModels;
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Extensions;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class SegmentColours
    {
        /// <summary>
        /// Positive ramp: starting next to the pure green of _0, green drops and red rises through
        /// orange to red, then blue rises toward magenta; _p11 covers everything above 10.
        /// </summary>
        private static IHaveColour _p11 = new MyColour(191, 0, 143);
        private static IHaveColour _p10 = new MyColour(191, 0, 96);
        private static IHaveColour _p9 = new MyColour(191, 0, 48);
        private static IHaveColour _p8 = new MyColour(191, 0, 0);
        private static IHaveColour _p7 = new MyColour(191, 48, 0);
        private static IHaveColour _p6 = new MyColour(191, 64, 0);
        private static IHaveColour _p5 = new MyColour(191, 80, 0);
        private static IHaveColour _p4 = new MyColour(191, 96, 0);
        private static IHaveColour _p3 = new MyColour(143, 96, 0);
        private static IHaveColour _p2 = new MyColour(102, 143, 0);
        private static IHaveColour _p1 = new MyColour(54, 217, 0);
        private static IHaveColour _0 = new MyColour(0, 255, 0);
        /// <summary>
        /// Negative ramp mirrors the positive one with red and blue swapped, moving from green
        /// through teal and blue toward violet; _m11 covers everything below -10.
        /// </summary>
        private static IHaveColour _m1 = new MyColour(0, 217, 54);
        private static IHaveColour _m2 = new MyColour(0, 143, 102);
        private static IHaveColour _m3 = new MyColour(0, 96, 143);
        private static IHaveColour _m4 = new MyColour(0, 96, 191);
        private static IHaveColour _m5 = new MyColour(0, 80, 191);
        private static IHaveColour _m6 = new MyColour(0, 64, 191);
        private static IHaveColour _m7 = new MyColour(0, 48, 191);
        private static IHaveColour _m8 = new MyColour(0, 0, 191);
        private static IHaveColour _m9 = new MyColour(48, 0, 191);
        private static IHaveColour _m10 = new MyColour(96, 0, 191);
        private static IHaveColour _m11 = new MyColour(143, 0, 191);
        private static IHaveColour _pm12 = new MyColour(191, 0, 191);
        /// <summary>
        /// _white is the neutral colour, also returned for a zero z-score; _yellow and _black are
        /// the concurrent-pixel-size and zero-area warning colours.
        /// </summary>
        private static IHaveColour _white = new MyColour(255, 255, 255);
        private static IHaveColour _yellow = new MyColour(255, 255, 0);

        private static IHaveColour _black = new MyColour(0, 0, 0);

        private static List<MyColour> reddishColors = new List<MyColour>
        {
            new MyColour(255, 192, 203),
            new MyColour(255, 127, 80),
            new MyColour(240, 128, 128),
            new MyColour(250, 128, 114),
            new MyColour(255, 99, 71),
            new MyColour(255, 0, 0),
            new MyColour(220, 20, 60),
            new MyColour(178, 34, 34),
            new MyColour(139, 0, 0),
            new MyColour(128, 0, 0)
        };

        private static List<MyColour> blueishColors = new List<MyColour>
        {
            new MyColour(173, 216, 230),
            new MyColour(135, 206, 235),
            new MyColour(0, 191, 255),
            new MyColour(30, 144, 255),
            new MyColour(100, 149, 237),
            new MyColour(70, 130, 180),
            new MyColour(0, 128, 128),
            new MyColour(0, 0, 205),
            new MyColour(65, 105, 225),
            new MyColour(0, 0, 139)
        };

        /// <summary>
        /// Fixed colours for the sign-based getters below; each call returns the same instance.
        /// </summary>
        private static readonly MyColour PositiveZScore = new MyColour(65, 105, 225);
        private static readonly MyColour NegativeZScore = new MyColour(220, 20, 60);
        private static readonly MyColour GainGreen = new MyColour(64, 146, 62);
        private static readonly MyColour LossRed = new MyColour(224, 78, 53);

        public static IHaveColour GetConcurrentPixelSizeWarningColor()
        {
           return _yellow;
        }

      public static IHaveColour GetZeroAreaWarningColor()
        {
         return _black;
        }

        /// <summary>
        /// The input is rounded with Math.Round's default midpoint-to-even rule, so 2.5 becomes 2
        /// and 3.5 becomes 4. The integer then picks one ramp step: 3.4 gives _p3, -0.6 gives _m1,
        /// and 0.4 gives the pure green _0.
        /// </summary>
        public static IHaveColour GetStandardDeviationColor(double sd)
        {
            var num = (int)Math.Round(sd);
            // Checked before the switch so any value above 10 saturates at the last positive step
            // instead of reaching the default branch.
            if (num > 10)
                return _p11;

            switch (num)
            {
                case 10:
                    return _p10;
                case 9:
                    return _p9;
                case 8:
                    return _p8;
                case 7:
                    return _p7;
                case 6:
                    return _p6;
                case 5:
                    return _p5;
                case 4:
                    return _p4;
                case 3:
                    return _p3;
                case 2:
                    return _p2;
                case 1:
                    return _p1;
                case 0:
                    return _0;
                case -1:
                    return _m1;
                case -2:
                    return _m2;
                case -3:
                    return _m3;
                case -4:
                    return _m4;
                case -5:
                    return _m5;
                case -6:
                    return _m6;
                case -7:
                    return _m7;
                case -8:
                    return _m8;
                case -9:
                    return _m9;
                case -10:
                    return _m10;
                // Rounded values below -10 reach this branch and saturate at _m11.
                default:
                    {
                        if (num < -10)
                            return _m11;
                        return _white;
                    }
            }
        }

        /// <summary>
        /// Only the sign matters: positive gives royal blue, negative gives crimson, and exactly
        /// zero gives white.
        /// </summary>
        public static IHaveColour GetSegmentZScoreColor(int number)
        {
            if (number > 0)
            {
                return PositiveZScore;
            }
            if (number < 0)
            {
                return NegativeZScore;
            }
            return _white;
        }

        /// <summary>
        /// Zero is not a gain: only values above zero give green, while zero or any negative value
        /// gives red.
        /// </summary>
        public static IHaveColour GetCoreGainLossColor(int number)
        {
            if (number > 0)
            {
                return GainGreen;
            }
            return LossRed;
        }
    }
}
