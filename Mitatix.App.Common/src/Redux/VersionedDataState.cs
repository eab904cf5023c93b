/*
 * Adds a version number V to DataState. VersionedModifiedDate returns the inherited ModifiedDate
 * only when V equals Latest and null otherwise, so data saved under another version reads as
 * having no modified date.
 */
using System;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace Mitatix.App.Common.Redux
{
    public class VersionedDataState : DataState
    {
        [Newtonsoft.Json.JsonIgnore]
        public const Int32 Latest = 1;

        /// <summary>
        /// Defaults to 0 when it is never set, which differs from Latest (1), so
        /// VersionedModifiedDate is then null.
        /// </summary>
        public Int32 V { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public DateTime? VersionedModifiedDate
        {
            get
            {
                if (V == Latest)
                    return ModifiedDate;
                else
                    return null;
            }
        }
    }
}
