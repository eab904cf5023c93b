/*
 * Carries the loaded mineral groups together with a timestamp. The reducer replaces MineralGroups
 * with the list and copies the timestamp into LastUpdated.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Minerals.Messages
{
    public class FetchMineralGroupsSucceeded : Message
    {
        /// <summary>
        /// Chains to the two-argument constructor with the local DateTime.Now. Callers who need a
        /// fixed time can pass the date themselves.
        /// </summary>
        public FetchMineralGroupsSucceeded(IReadOnlyCollection<MineralGroup> minerals) : this(minerals, DateTime.Now)
        {
            MineralGroups = minerals;
        }

        public FetchMineralGroupsSucceeded(IReadOnlyCollection<MineralGroup> minerals, DateTime date) : base(nameof(FetchMineralGroupsSucceeded))
        {
            MineralGroups = minerals;
            Date = date;
        }

        public IReadOnlyCollection<MineralGroup> MineralGroups { get; }
        public DateTime Date { get; }

        public const string Type = nameof(FetchMineralGroupsSucceeded);
    }
}
