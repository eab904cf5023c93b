using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using IXTADOR.Shared.Services.DataTransferObjects;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.ClientResources.DataTransferObjects
{
    public class Project : IMetaDataTransferContext
    {
        /// <summary>
        /// The value the PixelSize comment describes as currently populated. PixelSize itself
        /// defaults to 0 unless something assigns it.
        /// </summary>
        public const double DefaultPixelSize = 1.6;

        #region Fields

        /// <summary>
        /// Value resolved to valid names for dto
        /// </summary>
        private bool areaNameResolved;
        
        #endregion
        
        /// <summary>
        /// Unique Identifier of Project.
        /// </summary>
        public string _id { get; set; }

        /// <summary>
        /// Project Name to be display.
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// The original project name
        /// </summary>
        public string OriginalProjectName { get; set; }

        /// <summary>
        /// Represents the client's ID from client table.  This Identifier
        /// is unique for all clients.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Projects resources displayed based upon the continent
        /// code values.  This value represents that value.
        /// </summary>
        public long? ContinentCode { get; set; }

        /// <summary>
        /// The name of the continent
        /// </summary>
        public string ContinentCodeName { get; set; }

        /// <summary>
        /// Projects resources displayed based upon the country
        /// code values.  This value represents that value.
        /// </summary>
        public long? CountryCode { get; set; }

        /// <summary>
        /// Projects resources displayed based upon the country
        /// code values.  This value represents that value's 
        /// associated name of that country.
        /// </summary>
        public string CountryName { get; set; }

        /// <summary>
        /// The region Id of a project
        /// </summary>
        public long? RegionId { get; set; }

        /// <summary>
        /// The region name of a project
        /// </summary>
        public string RegionName { get; set; }

        /// <summary>
        /// This property is represenation of Cons_Country which store as
        /// the initials of the country whereas CountryCode stores the 
        /// integer representation.
        ///
        /// RefProjects_Client.Country
        /// </summary>
        public long? LegacyCountryId { get; set; }

        /// <summary>
        /// The date the project was created.
        /// </summary>
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Legacy sql data props.
        /// </summary>
        public ProjectLegacyData LegacyData { get; set; }

        public class ProjectLegacyData
        {
            public long? ProjectId { get; set; }
            public long ClientId { get; set; }
            public string ProjectName { get; set; }
            public DateTime CreationDate { get; set; }
            public long ProcessRank { get; set; }
            public AreaLegacyData Area { get; set; }
        }

        /// <summary>
        /// Represents is ok to import data?
        /// </summary>
        public bool? CanImportData { get; set; }

        /// <summary>
        /// Pixal Size is alreday defined in vc+ reports.  value might
        /// different based upon the type of camera used. Currenlty we
        /// just, populate value with 1.6
        /// </summary>
        public double PixelSize { get; set; }

        /// <summary>
        /// Flag determining if the project is a demo account.
        /// </summary>
        public Boolean? IsDemoProject { get; set; }
        
        /// <summary>
        /// Flag determining if the project is a ALS project.
        /// </summary>
        public bool? IsALSProject { get; set; }

        
        /// <summary>
        /// MpuId is preferred, with a fallback to the legacy project id. Reading this throws if
        /// LegacyData is null and MpuId is unset.
        /// </summary>
        public long? Id => MpuId ?? ServerId;

        public string Name => OriginalProjectName;

        public long? MpuId { get; set; }

        /// <summary>
        /// The first read fills in the area names once from this project's name fields. Later
        /// changes to those fields are not carried over. Throws if LegacyData is null.
        /// </summary>
        public AreaLegacyData Area
        {
            get
            {
                // The flag is set before resolving because ResolveAreaName reads Area again, and
                // that re-entry must not recurse.
                if (!areaNameResolved && LegacyData.Area != null)
                {
                    areaNameResolved = true;
                    ResolveAreaName();
                }

                return LegacyData.Area;
            }
        }

        public Client Client { get; set; }
        
        /// <summary>
        /// Both of these dereference LegacyData without a null check.
        /// </summary>
        public long? ServerId => LegacyData.ProjectId;
        
        public long ProcessRank => LegacyData.ProcessRank;
        
        /// <summary>
        /// MetaDataTransferContext. For internal use only.
        /// </summary>
        public MetaDataTransferContext MetaDataTransferContext { get; set; }

        /// <summary>
        /// Writes into the shared LegacyData.Area object, so the names become visible to every
        /// holder of that object.
        /// </summary>
        private void ResolveAreaName()
        {
            // Area.Type parses AreaTable, so an unknown or null table name throws here.
            switch (Area.Type)
            {
                case AreaType.Continent:
                    Area.Name = ContinentCodeName;
                    break;
                case AreaType.Country:
                    Area.Name = CountryName; // we still support country-project
                    Area.ParentName = ContinentCodeName;
                    break;
                // Every type other than continent or country takes the region name.
                default:
                    Area.Name = RegionName; // we still support region-project
                    break;
            }
        }
        
        public TrayTypeDTO TrayType { get; set; }
    }

    public class TrayTypeDTO
    {
        public string Description { get; set; }
        public string Name { get; set; }
        public TrayTypeEnum Value { get; set; }
    }
}
