/*
 * RGB value type with the same named colours and channel values as HaveColour. Channels are set
 * only through the constructor, and each static property returns a new value, so copies never
 * share state. It declares no equality members, so == does not compile for it and Equals falls
 * back to the default value-type comparison of fields.
 */
using IXTADOR.Shared.Services.General.Colour;

namespace IXTADOR.Shared.Services.General.Colour
{
    public struct SimpleColour : IHaveColour
    {
        #region Colour Enum List
        /// <summary>
        /// DistanceTo(LightRed) is √(116² + 99² + 71²) ≈ 168.2.
        /// </summary>
        public static SimpleColour DarkRed
        {
            get
            {
                var colour = new SimpleColour(0x8B,
                    0x00,
                    0x00);

                return colour;
            }
        }

        /// <summary>
        /// AsInt gives 255, but AsColour(255) returns a HaveColour with these channels, not a
        /// SimpleColour.
        /// </summary>
        public static SimpleColour Red
        {
            get
            {
                var colour = new SimpleColour(0xFF,
                    0x00,
                    0x00);

                return colour;
            }
        }

        public static SimpleColour LightRed
        {
            get
            {
                var colour = new SimpleColour(0xFF,
                    0x63,
                    0x47);

                return colour;
            }
        }

        public static SimpleColour DarkGreen
        {
            get
            {
                var colour = new SimpleColour(0x00,
                    0x64,
                    0x00);

                return colour;
            }
        }

        public static SimpleColour Green
        {
            get
            {
                var colour = new SimpleColour(0x00,
                    0x80,
                    0x00);

                return colour;
            }
        }


        /// <summary>
        /// ToHex gives #90EE90, and HexToColour("#90ee90") reads it back into a HaveColour because
        /// lower-case digits pass the pattern and Convert.ToByte.
        /// </summary>
        public static SimpleColour LightGreen
        {
            get
            {
                var colour = new SimpleColour(0x90,
                    0xEE,
                    0x90);

                return colour;
            }
        }
        public static SimpleColour DarkBlue
        {
            get
            {
                var colour = new SimpleColour(0x00,
                    0x00,
                    0x8B);

                return colour;
            }
        }

        /// <summary>
        /// From LightBlue, ClosestColour between Blue and DarkBlue returns Blue: √77210 ≈ 277.9
        /// against √84866 ≈ 291.3.
        /// </summary>
        public static SimpleColour Blue
        {
            get
            {
                var colour = new SimpleColour(0x00,
                    0x00,
                    0xFF);

                return colour;
            }
        }

        public static SimpleColour LightBlue
        {
            get
            {
                var colour = new SimpleColour(0xAD,
                    0xD8,
                    0xE6);

                return colour;
            }
        }

        public static SimpleColour DarkYellow
        {
            get
            {
                var colour = new SimpleColour(0xB8,
                    0x86,
                    0x0B);

                return colour;
            }
        }

        /// <summary>
        /// HexToColour("FF0") gives the same channels, since F·17 = 255 and 0·17 = 0.
        /// </summary>
        public static SimpleColour Yellow
        {
            get
            {
                var colour = new SimpleColour(0xFF,
                    0xFF,
                    0x00);

                return colour;
            }
        }

        public static SimpleColour LightYellow
        {
            get
            {
                var colour = new SimpleColour(0xFF,
                    0xFF,
                    0xE0);

                return colour;
            }
        }

        public static SimpleColour DarkPurple
        {
            get
            {
                var colour = new SimpleColour(0x80,
                    0x00,
                    0x80);

                return colour;
            }
        }

        public static SimpleColour Purple
        {
            get
            {
                var colour = new SimpleColour(0x80,
                    0x00,
                    0x80);

                return colour;
            }
        }

        public static SimpleColour LightPurple
        {
            get
            {
                var colour = new SimpleColour(0xDD,
                    0xA0,
                    0xDD);

                return colour;
            }
        }

        public static SimpleColour DarkCyan
        {
            get
            {
                var colour = new SimpleColour(0x00,
                    0x8B,
                    0x8B);

                return colour;
            }
        }

        public static SimpleColour Cyan
        {
            get
            {
                var colour = new SimpleColour(0x00,
                    0xFF,
                    0xFF);

                return colour;
            }
        }

        /// <summary>
        /// Only R differs from Cyan, so DistanceTo(Cyan) is 224.
        /// </summary>
        public static SimpleColour LightCyan
        {
            get
            {
                var colour = new SimpleColour(0xE0,
                    0xFF,
                    0xFF);

                return colour;
            }
        }

        public static SimpleColour DarkOrange
        {
            get
            {
                var colour = new SimpleColour(0xFF,
                    0x8C,
                    0x00);

                return colour;
            }
        }

        /// <summary>
        /// Assigning this value to another variable copies all three channels.
        /// </summary>
        public static SimpleColour Orange
        {
            get
            {
                var colour = new SimpleColour(0xFF,
                    0xA5,
                    0x00);

                return colour;
            }
        }

        public static SimpleColour LightOrange
        {
            get
            {
                var colour = new SimpleColour(0xFF,
                    0xDA,
                    0xB9);

                return colour;
            }
        }

        public static SimpleColour DarkPink
        {
            get
            {
                var colour = new SimpleColour(0xFF,
                    0x69,
                    0xB4);

                return colour;
            }
        }

        public static SimpleColour Pink
        {
            get
            {
                var colour = new SimpleColour(0xFF,
                    0xC0,
                    0xCB);

                return colour;
            }
        }

        public static SimpleColour LightPink
        {
            get
            {
                var colour = new SimpleColour(0xFF,
                    0xB6,
                    0xC1);

                return colour;
            }
        }
        public static SimpleColour DarkBrown
        {
            get
            {
                var colour = new SimpleColour(0x8B,
                    0x45,
                    0x13);

                return colour;
            }
        }

        public static SimpleColour Brown
        {
            get
            {
                var colour = new SimpleColour(0xA5,
                    0x2A,
                    0x2A);

                return colour;
            }
        }

        public static SimpleColour LightBrown
        {
            get
            {
                var colour = new SimpleColour(0xD2,
                    0x69,
                    0x1E);

                return colour;
            }
        }

        /// <summary>
        /// DistanceTo(Grey) is √(3·41²) ≈ 71.0; the squared value 5043 exceeds CloseColourSquared.
        /// </summary>
        public static SimpleColour DarkGrey
        {
            get
            {
                var colour = new SimpleColour(0xA9,
                    0xA9,
                    0xA9);

                return colour;
            }
        }

        /// <summary>
        /// The one named value IsGrey accepts: exactly 128 in every channel.
        /// </summary>
        public static SimpleColour Grey
        {
            get
            {
                var colour = new SimpleColour(0x80,
                    0x80,
                    0x80);

                return colour;
            }
        }

        public static SimpleColour LightGrey
        {
            get
            {
                var colour = new SimpleColour(0xD3,
                    0xD3,
                    0xD3);

                return colour;
            }
        }


        public static SimpleColour DarkBlack
        {
            get
            {
                var colour = new SimpleColour(0x00,
                    0x00,
                    0x00);

                return colour;
            }
        }

        /// <summary>
        /// default(SimpleColour) also holds 0, 0, 0 and cannot be told apart from Black.
        /// ClosestColour&lt;SimpleColour&gt; returns such a default when its base colour is null.
        /// </summary>
        public static SimpleColour Black
        {
            get
            {
                var colour = new SimpleColour(0x00,
                    0x00,
                    0x00);

                return colour;
            }
        }

        public static SimpleColour LightBlack
        {
            get
            {
                var colour = new SimpleColour(0x69,
                    0x69,
                    0x69);

                return colour;
            }
        }

        public static SimpleColour DarkWhite
        {
            get
            {
                var colour = new SimpleColour(0xFF,
                    0xFF,
                    0xFF);

                return colour;
            }
        }

        /// <summary>
        /// OverlayBlend with this over a Black base at 0.25 gives 0.25·255 = 63.75, cut to 63 per
        /// channel, and an opacity of 1.5 is clamped to 1, giving 255.
        /// </summary>
        public static SimpleColour White
        {
            get
            {
                var colour = new SimpleColour(0xFF,
                    0xFF,
                    0xFF);

                return colour;
            }
        }

        public static SimpleColour LightWhite
        {
            get
            {
                var colour = new SimpleColour(0xF5,
                    0xF5,
                    0xF5);

                return colour;
            }
        }

        public static SimpleColour YellowGreen
        {
            get
            {
                var colour = new SimpleColour(0x9A,
                    0xCD,
                    0x32);

                return colour;
            }
        }
        #endregion

        #region Extra Properties / Fields
        /// <summary>
        /// Stores the channels as given, without range checks; the private setters leave this as
        /// the only way to set them.
        /// </summary>
        public SimpleColour(int r, int g, int b)
        {
            R = r;
            G = g;
            B = b;
        }

        public int R { get; private set; }

        public int G { get; private set; }

        public int B { get; private set; }
        #endregion
    }
}
