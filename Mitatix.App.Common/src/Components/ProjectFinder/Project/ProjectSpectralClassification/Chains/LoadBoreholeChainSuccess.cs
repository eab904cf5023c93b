/*
 * Message sent by the chain's last handler once every step found its data in state. It carries
 * both ids and a result object, which the chain sets to a bare new object().
 */
using Mitatix.App.Common.Redux;
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Chains
{
    public class LoadBoreholeChainSuccess : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "LoadBoreholeChainSuccess";

        public string ProjectId { get; }
        public string BoreholeId { get; }

        public object Result { get; }

        /// <summary>
        /// No constructor assigns ModifiedDate, so it stays at default(DateTime).
        /// </summary>
        public DateTime ModifiedDate { get; }

        public LoadBoreholeChainSuccess(string projectId, string boreholeId, object result) : base(Type)
        {
            this.ProjectId = projectId;
            this.BoreholeId = boreholeId;
            this.Result = result;
        }
    }
}
