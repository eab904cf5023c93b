/*
 * Message sent by the chain's first handler, only when the borehole's DetailsChainLoader is not
 * already busy. It names the project and borehole whose load chain has begun.
 */
using Mitatix.App.Common.Redux;
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Chains
{
    public class LoadBoreholeChainStarted : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "LoadBoreholeChainStarted";

        public LoadBoreholeChainStarted(string projectId, string boreholeId) : base(Type)
        {
            this.ProjectId = projectId;
            this.BoreholeId = boreholeId;
        }

        public string ProjectId { get; }

        public string BoreholeId { get; set; }
    }
}
