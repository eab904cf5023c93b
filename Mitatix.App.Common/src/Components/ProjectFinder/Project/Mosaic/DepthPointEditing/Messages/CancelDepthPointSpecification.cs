/*
 * Message carrying the project, borehole and box ids for cancelling a depth point specification.
 * It implements both the borehole-specific and the box-specific interface, so either id can be
 * read through them.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages
{
    public class CancelDepthPointSpecification : Message, IBoreholeSpecific, IBoxSpecific
    {
        /// <summary>
        /// This Type string is passed to the base constructor and identifies this message kind.
        /// </summary>
        public const string Type = "CancelDepthPointSpecification";

        public CancelDepthPointSpecification(string projectId, string boreholeId, string boxId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
        }

        public string ProjectId { get; }
        
        public string BoreholeId { get; }
        
        public string BoxId { get; }
    }
}
