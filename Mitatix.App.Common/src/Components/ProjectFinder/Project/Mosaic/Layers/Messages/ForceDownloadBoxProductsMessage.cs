/*
 * An immutable message naming a project and a borehole together with one image product subsection,
 * passing its Type constant to the Message base.
 */
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages
{
    public class ForceDownloadBoxProductsMessage : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "ForceDownloadBoxProductsMessage";

        public ForceDownloadBoxProductsMessage(string projectId, string boreholeId,
            ImageProductSubSection subSectionToAdd) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            // The constructor parameter subSectionToAdd is exposed under the name
            // ProductToDownload.
            ProductToDownload = subSectionToAdd;
        }

        public string ProjectId { get; }
        public ImageProductSubSection ProductToDownload { get; }
        public string BoreholeId { get; }
    }
}
