/*
 * Carries no behaviour: the three ids place the collection, two flags track publishing, and
 * DateModified is read and written through UnixDateTimeConverter when serialised as JSON.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects
{
    /// <summary>
    /// An annotation group's collection on one borehole: its annotations and publishing state.
    /// </summary>
    public class AnnotationGroupInstance
    {
        public string ProjectId { get; set; }

        public string BoreholeId { get; set; }

        public string AnnotationGroupId { get; set; }

        public IEnumerable<AnnotationInstance> Annotations { get; set; }

        public bool HasPublished { get; set; }

        /// <summary>
        /// Separate from HasPublished, so a published collection can still show edits that are not
        /// yet published.
        /// </summary>
        public bool HasUnpublishedChanges { get; set; }

        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime DateModified { get; set; }
    }
}
