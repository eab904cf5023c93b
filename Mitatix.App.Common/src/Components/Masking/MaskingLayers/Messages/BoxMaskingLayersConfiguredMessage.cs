/*
 * Hands MaskingOverlayState a list of image sub-sections to show as box masking layers. Through
 * IProjectSpecific and IBoreholeSpecific, it is tagged with the project and borehole it belongs
 * to.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.MaskingLayers.Messages
{
    public class BoxMaskingLayersConfiguredMessage : Message, IProjectSpecific, IBoreholeSpecific
    {
        /// <summary>
        /// The overlay reducer matches on this string, not on the class name.
        /// </summary>
        public const string Type = "AddBoxMaskingLayersMessage";

        public BoxMaskingLayersConfiguredMessage(IEnumerable<ImageProductSubSection> subSectionsToAdd, string projectId, string boreholeId) : base(Type)
        {
            ProductsToAdd = subSectionsToAdd;
            BoreholeId = boreholeId;
            ProjectId = projectId;
        }

        public IEnumerable<ImageProductSubSection> ProductsToAdd { get; }

        public string BoreholeId { get; }

        public string ProjectId { get; }
    }
}
