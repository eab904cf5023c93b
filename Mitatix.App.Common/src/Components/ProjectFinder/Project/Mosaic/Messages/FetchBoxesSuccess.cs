/*
 * An immutable message that carries the boxes loaded for one borehole, along with its project id
 * and the time they arrived. FetchBoreholeDetails dispatches it before requesting depth info and
 * metadata.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
    public class FetchBoxesSuccess : Message, IBoreholeSpecific
    {
        public const string Type = "FetchBoxesSuccess";
        public FetchBoxesSuccess(string projectId, string boreholeId, IEnumerable<Box> boxes, DateTime now) : base(Type)
        {
            Boxes = boxes;
            ProjectId = projectId;
            BoreholeId = boreholeId;
            AtTime = now;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public DateTime AtTime { get; }
        /// <summary>
        /// FetchBoreholeDetails supplies an already enumerated List here.
        /// </summary>
        public IEnumerable<Box> Boxes { get; }
    }
}
