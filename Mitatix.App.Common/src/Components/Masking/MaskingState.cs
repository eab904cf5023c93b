/*
 * Groups the masking sub-states into one object and runs each incoming message through all six
 * sub-reducers, storing each result back on the same instance. Every sub-state is marked
 * JsonIgnore, so serializing a MaskingState with Newtonsoft.Json writes none of them. The
 * Selectors extensions read from this object.
 */
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter;
using Mitatix.App.Common.Components.Masking.MaskingLayers;
using Mitatix.App.Common.Components.Masking.MaskingSidePanel;
using Mitatix.App.Common.Components.Masking.QualityAssurance;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.TrayMaskEditor;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.Masking
{
    public class MaskingState
    {
        [JsonIgnore]
        public MaskingOverlayState OverlayState { get; set; } = new MaskingOverlayState();
        [JsonIgnore]
        public MaskBoxDisplayFilterState BoxDisplayFilterState { get; set; } = new MaskBoxDisplayFilterState();
        [JsonIgnore]
        public TrayMaskEditingSelectorState BoxMaskEditingSelectorState { get; set; } = new TrayMaskEditingSelectorState();
        [JsonIgnore]
        public TrayMaskEditorState BoxMaskEditorState { get; set; } = new TrayMaskEditorState();
        [JsonIgnore]
        public MaskingSidePanelState SidePanelState { get; set; } = new MaskingSidePanelState();
        [JsonIgnore]
        public QualityAssuranceState QualityAssurance { get; set; } = new QualityAssuranceState();

        /// <summary>
        /// The input instance is changed in place and returned, so anyone holding the old reference
        /// also sees the new slices. Each sub-reducer receives only its own slice and the same
        /// message. A sub-reducer that ignores the message leaves the slice it returns in place, as
        /// MaskingSidePanelState.Reduce does in its default case.
        /// </summary>
        public static MaskingState Reduce(MaskingState inputState, Message message)
        {
            inputState.BoxDisplayFilterState = MaskBoxDisplayFilterState.Reduce(inputState.BoxDisplayFilterState, message);
            inputState.OverlayState = MaskingOverlayState.Reduce(inputState.OverlayState, message);
            inputState.BoxMaskEditingSelectorState = TrayMaskEditingSelectorState.Reduce(inputState.BoxMaskEditingSelectorState, message);
            inputState.BoxMaskEditorState = TrayMaskEditorState.Reduce(inputState.BoxMaskEditorState, message);
            inputState.SidePanelState = MaskingSidePanelState.Reduce(inputState.SidePanelState, message);
            inputState.QualityAssurance = QualityAssuranceState.Reduce(inputState.QualityAssurance, message);
            return inputState;
        }
    }
}
