/*
 * Two messages bracket a fetch of all boreholes; each hands its Type constant to the Message base
 * constructor.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class FetchAllBoreholesDone : Message
    {
        public const string Type = "FetchAllBoreholesDone";

        public FetchAllBoreholesDone() : base(Type)
        {
        }
    }

    public class FetchAllBoreholesStarted : Message
    {
        public const string Type = "FetchAllBoreholesStarted";

        public FetchAllBoreholesStarted(int requestCount) : base(Type)
        {
            // The constructor's requestCount value is exposed as NumberOfProjects.
            NumberOfProjects = requestCount;
        }

        public int NumberOfProjects { get; }
    }
}
