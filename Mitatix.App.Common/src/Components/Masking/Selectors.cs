/*
 * Adds extension lookups on MaskingState for overlay layer settings and for per-box quality data.
 * Every layer lookup resolves to the one shared overlay state.
 */
using IXTADOR.Shared.Services.Quality;
using Mitatix.App.Common.Components.Masking.MaskingLayers;
using Mitatix.App.Common.Components.Masking.QualityAssurance;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.TrayMaskEditor;
using Mitatix.App.Common.Components.Masking.MaskingSidePanel;

namespace Mitatix.App.Common.Components.Masking
{
    public static class Selectors
    {
        public static MaskingOverlayState GetDefaultLayerConfig(this MaskingState state)
        {
            return state.OverlayState;
        }

        /// <summary>
        /// The borehole id is not read, so every borehole gets the same object that
        /// GetDefaultLayerConfig returns.
        /// </summary>
        public static MaskingOverlayState GetLayerConfigForBorehole(this MaskingState state, string boreholeId)
        {
            return GetDefaultLayerConfig(state);
        }

        /// <summary>
        /// The box id is likewise unused, so every box shares the default overlay state.
        /// </summary>
        public static MaskingOverlayState GetLayerConfigForBox(this MaskingState state, string boxId)
        {
            return GetDefaultLayerConfig(state);
        }

        /// <summary>
        /// Passes the three ids unchanged to the quality-assurance slice's own lookup.
        /// </summary>
        public static BoxQAQCMetaDataDto GetSensorQAQCMetaDataForBox(this MaskingState state, string projectId, string boreholeId, string boxId)
        {
            return state.QualityAssurance.GetSensorQAQCMetaDataForBox(projectId, boreholeId, boxId);
        }
    }
}
