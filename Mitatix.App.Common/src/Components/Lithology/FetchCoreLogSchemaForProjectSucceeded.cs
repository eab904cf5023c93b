/*
 * Message carrying the result of a successful schema fetch for one project and type key. The
 * reducer always records Date as LastUpdated and clears any error, but replaces the stored items
 * and ModifiedDate only when RockTypes reports a change.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Lithology
{
    public class FetchCoreLogSchemaForProjectSucceeded : Message, ICoreLogTypeSpecific
    {
        public const string Type = nameof(FetchCoreLogSchemaForProjectSucceeded);

        /// <summary>
        /// Stamps the message with the local time at construction, and that time becomes the
        /// project's LastUpdated.
        /// </summary>
        public FetchCoreLogSchemaForProjectSucceeded(string projectId, string typeKey,
            Cachable<IEnumerable<CoreLogItemDTO>> rockTypes) : this(projectId, typeKey, rockTypes, DateTime.Now)
        {
        }

        public FetchCoreLogSchemaForProjectSucceeded(string projectId, string typeKey,
            Cachable<IEnumerable<CoreLogItemDTO>> rockTypes, DateTime date) : base(
            nameof(FetchCoreLogSchemaForProjectSucceeded))
        {
            ProjectId = projectId;
            TypeKey = typeKey;
            RockTypes = rockTypes;
            Date = date;
        }

        public string ProjectId { get; }
        public string TypeKey { get; }
        public Cachable<IEnumerable<CoreLogItemDTO>> RockTypes { get; }
        public DateTime Date { get; }
    }
}
