namespace IXTADOR.Shared.Services.JobManagerService.DataTransferObjects
{
    using IXTADOR.Shared.Services.General.Parsing;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    /// <summary>Contains URL parameters for the Borehole import APIs</summary>
    public class BoreholeImportJobUrlParams
    {
        /// <summary>
        /// IXTADOR Client Identifier
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// IXTADOR Project Identifier
        /// </summary>
        public string ProjectId { get; set; }

        /// <summary>
        /// IXTADOR Sensor
        /// </summary>
        public int Sensor { get; set; }

        /// <summary>
        /// Import fot type ID
        /// </summary>
        public int FileTypeId { get; set; }

        /// <summary>
        /// Borehole job ID
        /// </summary>
        public string BoreholeJobId { get; set; }
    }

    /// <summary>Represents a borehole import request</summary>
    public class BoreholeImportJobRequest : BoreholeImportJobUrlParams
    {
        /// <summary>
        /// IXTADOR Borehole Identifier
        /// </summary>
        public string BoreholeId { get; set; }

        /// <summary>
        /// IXTADOR Borehole name
        /// </summary>
        public string BoreholeName { get; set; }

        /// <summary>
        /// Ignore import warnings
        /// </summary>
        public bool IgnoreWarnings { get; set; }

        /// <summary>
        /// Top of list boxes in longcore.
        /// </summary>
        public bool IsTLBR { get; set; }

        /// <summary>
        /// IXTADOR Borehole IDepths are in Feet.
        /// </summary>
        public bool InFeet { get; set; }

        /// <summary>
        /// Box request list
        /// </summary>
        public List<BoreholeImportJobBoxRequest> Boxes { get; set; }
    }

    /// <summary>Represents a borehole box creation request.</summary>
    public class BoreholeImportJobBoxRequest
    {
        /// <summary>
        /// Box unique ID - if empty string id will be generated.
        /// </summary>
        public string BoxId { get; set; }

        /// <summary>
        /// Box user friendly name
        /// </summary>
        public string BoxName { get => BoxNumber; }

        /// <summary>
        /// Box user friendly name/number - IXTADOR
        /// </summary>
        public string BoxNumber { get; set; }

        /// <summary>
        /// Box start top depth - IXTADOR
        /// </summary>
        public double BoxStart { get; set; }

        /// <summary>
        /// Box end bottom depth - IXTADOR
        /// </summary>
        public double BoxEnd { get; set; }

        /// <summary>
        /// BOx image extension - IXTADOR
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// Box image width - IXTADOR
        /// </summary>
        public long Width { get; set; }

        /// <summary>
        /// Box image Height - IXTADOR
        /// </summary>
        public long Height { get; set; }

        /// <summary>
        /// Box JobId
        /// </summary>
        public string BoxJobId { get; set; }
    }

    /// <summary>Represents a borehole created import response.</summary>
    public class BoreholeImportJobResponse
    {
        /// <summary>
        /// IXTADOR Client Identifier
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// IXTADOR Project Identifier
        /// </summary>
        public string ProjectId { get; set; }

        /// <summary>
        /// IXTADOR Sensor
        /// </summary>
        public int SensorId { get; set; }

        /// <summary>
        /// Import fot type ID
        /// </summary>
        public int FileTypeId { get; set; }

        /// <summary>
        /// Import type silent, interactive, existing
        /// </summary>
        public string ImportType { get; set; }

        /// <summary>
        /// Job Status: pending, completed, failed
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Job creators username
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Job created date
        /// </summary>
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime DateCreated { get; set; }

        #region DATABASE

        /// <summary>
        /// IXTADOR Import job internal database id
        /// </summary>
        public string _id { get; set; }

        /// <summary>
        /// IXTADOR Borehole Job Identifier - created by job-manager
        /// </summary>
        public string BoreholeJobId { get; set; }

        /// <summary>
        /// IXTADOR Borehole Identifier
        /// </summary>
        public string BoreholeId { get; set; }

        /// <summary>
        /// Borehole box requests
        /// </summary>
        public List<BoreholeImportJobBoxResponse> Boxes { get; set; }
        
        #endregion
    }

    /// <summary>Represents a borehole created import response.</summary>
    public class BoreholeImportJobBoxResponse
    {
        #region DATABASE

        /// <summary>
        /// IXTADOR Borehole box job internal database id
        /// </summary>
        public string _id { get; set; }

        /// <summary>
        /// Job Id this job belongs to
        /// </summary>
        public string BoxId { get; set; }

        /// <summary>
        /// Job Id this job belongs to
        /// </summary>
        public string BoreholeJobId { get; set; }

        /// <summary>
        /// Box user friendly name - IXTADOR
        /// </summary>
        public string BoxNumber { get; set; }

        /// <summary>
        /// Box start top depth - IXTADOR
        /// </summary>
        public double BoxStart { get; set; }

        /// <summary>
        /// Box end bottom depth - IXTADOR
        /// </summary>
        public double BoxEnd { get; set; }

        /// <summary>
        /// Box user friendly name - IXTADOR
        /// </summary>
        public string BoxName { get; set; }

        /// <summary>
        /// Job Status: pending, completed, failed
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Job creators username
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Job created date
        /// </summary>
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Job completed date
        /// </summary>
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime? CompletedDate { get; set; }

        #endregion

        /// <summary>
        /// The properties from here on sit outside the DATABASE region.
        /// </summary>
        public string ClientId { get; set; }

        public string ProjectId { get; set; }
        /// <summary>
        /// This is named SensorId, unlike Sensor on the request types, so the JSON names differ
        /// between requests and responses.
        /// </summary>
        public int SensorId { get; set; }

        public int FileTypeId { get; set; }

        /// <summary>
        /// Import type silent, interactive, existing
        /// </summary>
        public string ImportType { get; set; }

        /// <summary>
        /// This links to the BoxJobId that BoreholeImportFileRequest sends to get an upload URL.
        /// </summary>
        public string BoxJobId { get; set; }
    }

    /// <summary>
    /// Borehole import file request parameters
    /// </summary>
    public class BoreholeImportFileRequest : BoreholeImportJobUrlParams
    {
        /// <summary>IXTADOR Box Job Identifier</summary>
        /// <value>The BoxJobId</value>
        public string BoxJobId { get; set; }

        /// <summary>
        /// Gets or sets the content type.
        /// </summary>
        /// <value>
        /// The content type.
        /// </value>
        public string ContentType { get; set; } = "image/jpeg";
    }

    /// <summary>
    /// Represents S3 presigned URL for file upload directly to Amazon S3
    /// </summary>
    public class BoreholeImportFileResponse
    {        
        /// <summary>
        /// Gets or sets the pre-signed URL.
        /// </summary>
        /// <value>
        /// The pre-signed URL.
        /// </value>
        public string UploadUrl { get; set; }

        /// <summary>
        /// AWS S3 key
        /// </summary>
        public string S3Key { get; set; }

        /// <summary>
        /// The number of seconds the URL expires in. Default is 1 hour.
        /// </summary>
        public int ExpiresInSeconds { get; set; }
    }
}
