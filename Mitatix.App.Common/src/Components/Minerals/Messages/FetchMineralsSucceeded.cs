/*
 * Carries the loaded minerals and a timestamp. The one-argument constructor stamps the local
 * DateTime.Now, and the reducer stores that time as LastUpdated.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Minerals.Messages
{
    public class FetchMineralsSucceeded : Message
    {
        public FetchMineralsSucceeded(IReadOnlyCollection<Mineral> minerals) : this(minerals, DateTime.Now)
        {
            Minerals = minerals;
        }

        public FetchMineralsSucceeded(IReadOnlyCollection<Mineral> minerals, DateTime date) : base(nameof(FetchMineralsSucceeded))
        {
            Minerals = minerals;
            Date = date;
        }

        public IReadOnlyCollection<Mineral> Minerals { get; }
        public DateTime Date { get; }

        public const string Type = nameof(FetchMineralsSucceeded);
    }
}
