/*
 * Defines the camel-case shape a mineral group is saved in, plus extensions that convert and blend
 * groups. ToSaveFormat copies fields with a generic conversion, then sets r, g and b from the
 * nullable source values. ToUsedMineralGroup converts to the project subtype. OverlayBlend mixes
 * two groups' colours by alpha compositing and joins their names.
 */
using IXTADOR.Shared.Services.General.Extensions;
using System;
using System.Text;

namespace IXTADOR.Shared.Services.Mineral.DataTransferObjects
{
    public class MineralGroupSaveFormat
    {
        public string title { get; set; }
        public int r { get; set; }
        public int g { get; set; }
        public int b { get; set; }
        public string description { get; set; }
        public string shortCode { get; set; }
    }

    public static class MineralGroupExtensions
    {
        public static MineralGroupSaveFormat ToSaveFormat(this MineralGroup mineralGroup)
        {
            var response = mineralGroup.UnsafeConvert<MineralGroupSaveFormat>(camelCase: true);
            // R, G and B must all have values, or Value throws InvalidOperationException; they are
            // set here because the save format holds non-nullable ints.
            response.r = mineralGroup.R.Value;
            response.g = mineralGroup.G.Value;
            response.b = mineralGroup.B.Value;
            return response;
        }

        public static ProjectMineralGroup ToUsedMineralGroup(this MineralGroup mineralGroup)
        {
            return mineralGroup.Convert<ProjectMineralGroup, MineralGroup>();
        }

        public static MineralGroup OverlayBlend(this MineralGroup baseLayer, MineralGroup topLayer, double opacity)
        {
            // Opacity is clamped to the range 0 to 1, so 0 yields the base colour and 1 the top
            // colour.
            if (opacity < 0) opacity = 0;
            if (opacity > 1) opacity = 1;

            //  Alpha Compositing
            //  https://en.wikipedia.org/wiki/Alpha_compositing
            //  Output red = alpha * red of foreground (R) + (1 - alpha) * red of background (R)

            var baseR = baseLayer.R ?? 0;
            var baseG = baseLayer.G ?? 0;
            var baseB = baseLayer.B ?? 0;

            var topR = topLayer.R ?? 0;
            var topG = topLayer.G ?? 0;
            var topB = topLayer.B ?? 0;

            var outR = (opacity * topR) + ((1 - opacity) * baseR);
            var outG = (opacity * topG) + ((1 - opacity) * baseG);
            var outB = (opacity * topB) + ((1 - opacity) * baseB);

            // Example: opacity 0.25, top R 200 and base R 100 give 0.25*200 + 0.75*100 = 125. The
            // cast to byte drops any fraction. Names are joined top first, so "Qz" over "Fe" gives
            // "Qz-Fe".
            var response = new MineralGroup
            {
                R = (int)(byte)outR,
                G = (int)(byte)outG,
                B = (int)(byte)outB,
                ShortCode = topLayer.ShortCode + "-" + baseLayer.ShortCode,
                Title = topLayer.Title + "-" + baseLayer.Title
            };

            return response;
        }
    }
}
