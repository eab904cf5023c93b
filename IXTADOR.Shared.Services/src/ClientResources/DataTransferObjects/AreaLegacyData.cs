/*
 * Holds an area's table name and numeric keys, and derives read-only views from them. TableId is
 * the only stored key: MpuId and ServerId both read it, and setting MpuId to a non-null value
 * overwrites it.
 */
using System;

namespace IXTADOR.Shared.Services.ClientResources.DataTransferObjects
{
    public class AreaLegacyData
    {
        public string AreaTable
        {
            get;
            set;
        }

        public long TableId
        {
            get;
            set;
        }

        public long AreaId
        {
            get;
            set;
        }

        public long ClientId
        {
            get;
            set;
        }

        /// <summary>
        /// GenericAreaMpuId is used when set. Otherwise MpuId is used, which is never null because
        /// it reads TableId, so ServerId is never reached.
        /// </summary>
        public long Id
        {
            get
            {
                return this.GenericAreaMpuId ?? this.MpuId ?? this.ServerId;
            }
        }

        public long? MpuId
        {
            set
            {
                if (value != null)
                    this.TableId = value.Value;
            }
            get
            {
                return this.TableId;
            }
        }

        public string Name
        {
            get; set;
        }

        public string ParentName
        {
            get;
            set;
        }

        /// <summary>
        /// Parses AreaTable into AreaType, ignoring case. It throws when AreaTable is null or names
        /// no member.
        /// </summary>
        public AreaType Type
        {
            get
            {
                return (AreaType)Enum.Parse(typeof(AreaType), this.AreaTable, true);
            }
        }

        public long ServerId
        {
            get
            {
                return this.TableId;
            }
        }

        public long? GenericAreaMpuId { set; get; }
    }
}
