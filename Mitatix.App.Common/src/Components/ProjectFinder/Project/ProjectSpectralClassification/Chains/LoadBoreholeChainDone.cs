/*
 * Message that marks the borehole load chain as done for one project and borehole. It implements
 * IProjectSpecific and IBoreholeSpecific so both ids can be read off it.
 */
using Mitatix.App.Common.Redux;
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Chains
{
    public class LoadBoreholeChainDone : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "LoadBoreholeChainDone";

        public LoadBoreholeChainDone(string projectId, string boreholeId) : base(Type)
        {
            this.ProjectId = projectId;
            this.BoreholeId = boreholeId;
        }

        public string ProjectId { get; }

        /// <summary>
        /// Unlike ProjectId, BoreholeId has a public setter, so it can be changed after
        /// construction.
        /// </summary>
        public string BoreholeId { get; set; }
    }
}
