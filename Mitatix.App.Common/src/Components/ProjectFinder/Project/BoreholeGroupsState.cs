using System;
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    /// <summary>
    /// Network state for borehole groups; both lists start empty so readers never see null before
    /// the first load.
    /// </summary>
    public class BoreholeGroupsState : INetworkState
    {
        public  string ErrorMessage { get; set; }

        public bool IsFetching { get; set; }

        public DateTime? LastUpdated { get; set; }

        /// <summary>
        /// Groups that are visibile to the user on the project permission settings page
        /// (enabled groups are in this list)
        /// </summary>
        public IEnumerable<BoreholeGroups> VisibleGroups { get; set; } = Enumerable.Empty<BoreholeGroups>();

        /// <summary>
        /// Groups that are hidden to from evtaTia (even with enabled groups) 
        /// </summary>
        public IEnumerable<BoreholeGroups> HiddenGroups { get; set; } = Enumerable.Empty<BoreholeGroups>();
    }
}
