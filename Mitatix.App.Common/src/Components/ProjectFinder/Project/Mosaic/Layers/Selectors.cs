
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers
{
    public static class Selectors
    {
        /// <summary>
        /// Every layer selector below resolves to this single shared overlay state, so changes here
        /// apply to all boreholes and boxes alike.
        /// </summary>
        public static OverlayState GetDefaultLayerConfig(this AppState state)
        {
            return state.OverlayState;
        }

        /// <summary>
        /// Note boreholeId is unused for now, but may be used in the future to allow different layers for different boreholes.
        /// </summary>
        public static OverlayState GetLayerConfigForBorehole(this AppState state, string boreholeId)
        {
            // Returns the same instance as GetDefaultLayerConfig, so mutating the result changes
            // the shared state.
            return state.GetDefaultLayerConfig();
        }
 
        /// <summary>
        /// Note boxId is unused for now, but may be used in the future to allow different layers for different boxes.
        /// </summary>
        public static OverlayState GetLayerConfigForBox(this AppState state, string boxId)
        {
            return state.GetDefaultLayerConfig();
        }
    }
}
