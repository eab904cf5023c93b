/*
 * Messages reporting a box depth point fetch: Started when it begins, Success with the loaded
 * points and a timestamp, and Failed with the exception. All three expose the box id through
 * IBoxSpecific.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages
{
    public class FetchBoxDepthPointsStarted : Message, IBoxSpecific
    {
        public const string Type = "FetchBoxDepthPointsStarted";

        public FetchBoxDepthPointsStarted(string boxId) : base(Type)
        {
            BoxId = boxId;
        }

        public string BoxId { get; }
    }

    public class FetchBoxDepthPointsSuccess : Message, IBoxSpecific
    {
        public const string Type = "FetchBoxDepthPointsSuccess";

        public FetchBoxDepthPointsSuccess(string boxId, IEnumerable<BoxDepthPointEditing> depthPoints, DateTime at) 
            : base(Type)
        {
            BoxId = boxId;
            // The enumerable is stored exactly as given, without being copied or materialised.
            DepthPoints = depthPoints;
            AtTime = at;
        }

        public string BoxId { get; }

        public IEnumerable<BoxDepthPointEditing> DepthPoints { get; }
        
        /// <summary>
        /// AtTime records the moment chosen by the sender; FetchBoxDepthPoints passes the local
        /// time at which the points arrived.
        /// </summary>
        public DateTime AtTime { get; }
    }

    public class FetchBoxDepthPointsFailed : Message, IBoxSpecific
    {
        public const string Type = "FetchBoxDepthPointsFailed";

        public FetchBoxDepthPointsFailed(string boxId, Exception exception) 
            : base(Type)
        {
            BoxId = boxId;
            Exception = exception;
        }

        public string BoxId { get; }
        
        /// <summary>
        /// Holds the exception exactly as it was caught.
        /// </summary>
        public Exception Exception { get; }
    }
}
