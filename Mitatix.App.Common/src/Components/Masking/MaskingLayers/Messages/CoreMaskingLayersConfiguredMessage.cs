/*
 * Hands MaskingOverlayState pairs of image sub-sections for core masking, and each pair becomes
 * one layer. Through IProjectSpecific and IBoreholeSpecific, it is tagged with its project and
 * borehole.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;

namespace Mitatix.App.Common.Components.Masking.MaskingLayers.Messages
{
    public class CoreMaskingLayersConfiguredMessage : Message, IProjectSpecific, IBoreholeSpecific
    {
        /// <summary>
        /// The overlay reducer matches on this string, which differs from the class name.
        /// </summary>
        public const string Type = "AddCoreMaskingLayersMessage";

        public CoreMaskingLayersConfiguredMessage(Dictionary<ImageProductSubSection, ImageProductSubSection> subSectionsToAdd, string projectId, string boreholeId) : base(Type)
        {
            ProductsToAdd = subSectionsToAdd;
            BoreholeId = boreholeId;
            ProjectId = projectId;
        }

        public Dictionary<ImageProductSubSection, ImageProductSubSection> ProductsToAdd { get; }

        public string BoreholeId { get; }

        public string ProjectId { get; }
    }
}
