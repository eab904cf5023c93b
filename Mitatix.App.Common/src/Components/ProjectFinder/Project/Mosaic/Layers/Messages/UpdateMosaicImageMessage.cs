/*
 * An immutable message naming a project and a borehole together with an image product subsection,
 * passing its Type constant to the Message base. ProjectId, BoreholeId and Product are get-only
 * and set once in the constructor.
 */
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages
{
    public class UpdateMosaicImageMessage : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "UpdateMosaicImageMessage";

        private readonly ImageProductSubSection _product;

        public UpdateMosaicImageMessage(string projectId, string boreholeId, ImageProductSubSection product) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Product = product;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public ImageProductSubSection Product { get; }
    }
}
