/*
 * Announces that a configured layer was exported to a destination path, together with its borehole
 * state.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Services.Image;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.MvxMessages
{
    public class LayerExported : MvxMessage
    {
        public LayerExported(object sender, ConfiguredLayer configuredLayer, string destinationPath, BoreholeState borehole) : base(sender)
        {
            ConfiguredLayer = configuredLayer;
            DestinationPath = destinationPath;
            Borehole = borehole;
        }
        public ConfiguredLayer ConfiguredLayer { get; private set; }
        /// <summary>
        /// Unlike ConfiguredLayer, DestinationPath and Borehole have public setters, so any holder
        /// of the message can change them after it is published.
        /// </summary>
        public string DestinationPath { get; set; }
        public BoreholeState Borehole { get; set; }
    }
}
