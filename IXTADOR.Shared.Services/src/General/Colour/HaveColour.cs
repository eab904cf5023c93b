/*
 * Mutable RGB colour with a catalogue of named colours. Each static property builds a new instance
 * on every read, so a caller may change what it gets without affecting later reads. Equality goes
 * through IsEqualTo in IHaveColorExtensions, which compares R, G, B and the value GetPropertyValue
 * finds for Title; the operators and both Equals overloads reach it after their own reference and
 * null checks.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Parsing;

namespace IXTADOR.Shared.Services.General.Colour
{
    public class HaveColour : IPolymorphicColour, IEditableColour
    {
        #region Closest Colour
        /// <summary>
        /// On the scale of DistanceToSquared: colours 30, 40 and 0 apart in R, G and B give 900 +
        /// 1600 = 2500, a plain distance of 50.
        /// </summary>
        public const int CloseColourSquared = 2500;
        #endregion

        #region Colour Enum List
        /// <summary>
        /// Only R differs from Red, by 255 − 139 = 116, so DistanceTo(Red) is 116 and
        /// DistanceToSquared(Red) is 13456.
        /// </summary>
        public static HaveColour DarkRed
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0x8B,
                    G = 0x00,
                    B = 0x00
                };

                return colour;
            }
        }

        /// <summary>
        /// ToHex gives #FF0000, HexToColour("#F00") rebuilds these channels because F·17 = 255, and
        /// AsInt gives 255 because AsInt puts R in the lowest byte.
        /// </summary>
        public static HaveColour Red
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xFF,
                    G = 0x00,
                    B = 0x00
                };

                return colour;
            }
        }

        public static HaveColour LightRed
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xFF,
                    G = 0x63,
                    B = 0x47
                };

                return colour;
            }
        }

        /// <summary>
        /// G is 0x64 = 100, so DistanceTo(Green) is 128 − 100 = 28 and the squared distance 784
        /// stays under CloseColourSquared.
        /// </summary>
        public static HaveColour DarkGreen
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0x00,
                    G = 0x64,
                    B = 0x00
                };

                return colour;
            }
        }

        /// <summary>
        /// G is 0x80 = 128, so AsInt yields 128 &lt;&lt; 8 = 32768.
        /// </summary>
        public static HaveColour Green
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0x00,
                    G = 0x80,
                    B = 0x00
                };

                return colour;
            }
        }


        public static HaveColour LightGreen
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0x90,
                    G = 0xEE,
                    B = 0x90
                };

                return colour;
            }
        }
        public static HaveColour DarkBlue
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0x00,
                    G = 0x00,
                    B = 0x8B,
                };

                return colour;
            }
        }

        /// <summary>
        /// AsInt gives 0xFF &lt;&lt; 16 = 16711680, and AsColour on that number returns these
        /// channels again because the lowest byte is read as R.
        /// </summary>
        public static HaveColour Blue
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0x00,
                    G = 0x00,
                    B = 0xFF
                };

                return colour;
            }
        }

        public static HaveColour LightBlue
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xAD,
                    G = 0xD8,
                    B = 0xE6,
                };

                return colour;
            }
        }

        public static HaveColour DarkYellow
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xB8,
                    G = 0x86,
                    B = 0x0B
                };

                return colour;
            }
        }

        /// <summary>
        /// From Yellow, ClosestColour between Orange and LightYellow returns Orange: the distances
        /// are 90 on G and 224 on B.
        /// </summary>
        public static HaveColour Yellow
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xFF,
                    G = 0xFF,
                    B = 0x00
                };

                return colour;
            }
        }

        public static HaveColour LightYellow
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xFF,
                    G = 0xFF,
                    B = 0xE0
                };

                return colour;
            }
        }

        public static HaveColour DarkPurple
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0x80,
                    G = 0x00,
                    B = 0x80
                };

                return colour;
            }
        }

        /// <summary>
        /// From Purple, FurthestColour(Black, White) returns White: √(2·128²) ≈ 181.0 against
        /// √(2·127² + 255²) ≈ 311.9.
        /// </summary>
        public static HaveColour Purple
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0x80,
                    G = 0x00,
                    B = 0x80
                };

                return colour;
            }
        }

        public static HaveColour LightPurple
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xDD,
                    G = 0xA0,
                    B = 0xDD
                };

                return colour;
            }
        }

        public static HaveColour DarkCyan
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0x00,
                    G = 0x8B,
                    B = 0x8B
                };

                return colour;
            }
        }

        /// <summary>
        /// HexToColour("0FF") gives these channels, since 0·17 = 0 and F·17 = 255; the leading # is
        /// optional.
        /// </summary>
        public static HaveColour Cyan
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0x00,
                    G = 0xFF,
                    B = 0xFF
                };

                return colour;
            }
        }

        public static HaveColour LightCyan
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xE0,
                    G = 0xFF,
                    B = 0xFF
                };

                return colour;
            }
        }

        /// <summary>
        /// G is 0x8C = 140 against Orange's 165, so the two lie 25 apart, all on G.
        /// </summary>
        public static HaveColour DarkOrange
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xFF,
                    G = 0x8C,
                    B = 0x00
                };

                return colour;
            }
        }

        /// <summary>
        /// ToHex gives #FFA500 and GetHashCode gives 0xFFA500.
        /// </summary>
        public static HaveColour Orange
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xFF,
                    G = 0xA5,
                    B = 0x00
                };

                return colour;
            }
        }

        public static HaveColour LightOrange
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xFF,
                    G = 0xDA,
                    B = 0xB9
                };

                return colour;
            }
        }

        public static HaveColour DarkPink
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xFF,
                    G = 0x69,
                    B = 0xB4
                };

                return colour;
            }
        }

        public static HaveColour Pink
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xFF,
                    G = 0xC0,
                    B = 0xCB
                };

                return colour;
            }
        }

        public static HaveColour LightPink
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xFF,
                    G = 0xB6,
                    B = 0xC1
                };

                return colour;
            }
        }
        public static HaveColour DarkBrown
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0x8B,
                    G = 0x45,
                    B = 0x13
                };

                return colour;
            }
        }

        public static HaveColour Brown
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xA5,
                    G = 0x2A,
                    B = 0x2A
                };

                return colour;
            }
        }

        public static HaveColour LightBrown
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xD2,
                    G = 0x69,
                    B = 0x1E
                };

                return colour;
            }
        }

        /// <summary>
        /// IsGrey is false here; among these colours only Grey, with exactly 128 per channel,
        /// passes it.
        /// </summary>
        public static HaveColour DarkGrey
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xA9,
                    G = 0xA9,
                    B = 0xA9
                };

                return colour;
            }
        }

        public static HaveColour Grey
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0x80,
                    G = 0x80,
                    B = 0x80
                };

                return colour;
            }
        }

        public static HaveColour LightGrey
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xD3,
                    G = 0xD3,
                    B = 0xD3
                };

                return colour;
            }
        }


        /// <summary>
        /// All channels zero, so IsBlack is true here as for Black.
        /// </summary>
        public static HaveColour DarkBlack
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0x00,
                    G = 0x00,
                    B = 0x00
                };

                return colour;
            }
        }

        public static HaveColour Black
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0x00,
                    G = 0x00,
                    B = 0x00
                };

                return colour;
            }
        }

        /// <summary>
        /// 0x69 = 105 per channel, so IsBlack is false; that test allows no tolerance.
        /// </summary>
        public static HaveColour LightBlack
        {
            get
            {
                var colour = new HaveColour
                {
                    R = 0x69,
                    G = 0x69,
                    B = 0x69
                };

                return colour;
            }
        }

        public static HaveColour DarkWhite
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xFF,
                    G = 0xFF,
                    B = 0xFF
                };

                return colour;
            }
        }

        /// <summary>
        /// DistanceTo(Black) is √(3·255²) ≈ 441.67, the largest possible for channels in 0–255, and
        /// DistanceToSquared gives 195075.
        /// </summary>
        public static HaveColour White
        {
            get
            {
                var colour = new HaveColour
                {
                    R = 0xFF,
                    G = 0xFF,
                    B = 0xFF
                };

                return colour;
            }
        }

        public static HaveColour LightWhite
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0xF5,
                    G = 0xF5,
                    B = 0xF5
                };

                return colour;
            }
        }

        public static HaveColour YellowGreen
        {
            get
            {
                HaveColour colour = new HaveColour
                {
                    R = 0x9A,
                    G = 0xCD,
                    B = 0x32
                };

                return colour;
            }
        }
        #endregion

        #region Extra Properties / Fields
        /// <summary>
        /// Plain ints with public setters and no range checks; values outside 0–255 are stored as
        /// given.
        /// </summary>
        public int R { get; set; }

        public int G { get; set; }

        public int B { get; set; }

        /// <summary>
        /// Defaults to the class name, HaveColour.
        /// </summary>
        public string ObjectType { get; set; } = nameof(HaveColour);
        #endregion

        #region Extra Methods
        /// <summary>
        /// The casts to object make the null tests compare references instead of calling this
        /// operator again, which would recurse.
        /// </summary>
        public static bool operator ==(HaveColour obj1, HaveColour obj2)
        {
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            if ((object) obj1 == null)
            {
                return false;
            }

            if ((object) obj2 == null)
            {
                return false;
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(HaveColour obj1, HaveColour obj2)
        {
            return !(obj1 == obj2);
        }

        /// <summary>
        /// Typed path: after the null and reference checks the result is IsEqualTo's, so Title
        /// takes part as well as the channels.
        /// </summary>
        public bool Equals(HaveColour other)
        {
            if ((object) other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return this.IsEqualTo(other);
        }

        /// <summary>
        /// The as cast yields null for anything that is not a HaveColour, so a SimpleColour with
        /// the same channels compares unequal here.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as HaveColour);
        }

        /// <summary>
        /// Packs the channels as 0xRRGGBB when each lies in 0–255. Leaving Title out stays
        /// consistent with Equals, because equal objects already share R, G and B. The setters are
        /// public, so changing a channel on an object used as a dictionary key changes its hash.
        /// </summary>
        public override int GetHashCode()
        {
            // Equivalent to Color.ToArgb, except ignores existence of A
            return (R << 16) | (G << 8) | B;
        }
        #endregion
    }

}
