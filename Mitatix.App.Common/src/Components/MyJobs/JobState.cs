/*
 * Defines the job records kept in the jobs state: a base record with identity, status, error,
 * timestamps and nested sub-jobs, plus two import-specific subtypes that carry client, project,
 * sensor and file details. Each constructor stamps ObjectType with the runtime class name, so the
 * serialized form names its concrete type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.MyJobs
{
    public class JobState : IXTADOR.Shared.Services.General.Parsing.IPolymorphicJsonObject
    {
        public string JobId { get; set; }
        public string JobTitle { get; set; }
        public string JobDescription { get; set; }
        public string JobStatus { get; set; }
        public string Error { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime ModifiedDate { get; set; }
        public virtual List<JobState> SubJobs { get; set; }
        public string ObjectType { get; set; }
        public JobState()
        {
            // GetType() returns the runtime type, so for a subclass instance this already yields
            // the subclass name, for example "ImportBoxProductBoxState".
            ObjectType = GetType().Name;
        }
    }

    public class ImportBoreholeProductJobState : JobState
    {
        public string ClientId { get; set; }
        public string ProjectId { get; set; }
        public int SensorId { get; set; }
        public int FileTypeId { get; set; }
        public string BoreholeName { get; set; }

        public ImportBoreholeProductJobState()
        {
            ObjectType = GetType().Name;
        }
    }

    public class ImportBoxProductBoxState : JobState
    {
        public string ClientId { get; set; }
        public string ProjectId { get; set; }
        public int SensorId { get; set; }
        public int FileTypeId { get; set; }
        public string BoxNumber { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// Derived from Width and Height and excluded from JSON: 4000x3000 gives true, and a square
        /// image gives false.
        /// </summary>
        [JsonIgnore]
        public bool IsLandscape => Width > Height;
        public long FileSize { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int RotateDegrees { get; set; }
        public ImportBoxProductBoxState()
        {
            ObjectType = GetType().Name;
        }
    }
}
