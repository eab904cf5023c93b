namespace IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects
{
    /// <summary>
    /// One annotation: a depth interval of a borehole marked with one of the group's definitions.
    /// </summary>
    public class AnnotationInstance
    {
        public string _id { get; set; }

        public string ProjectId { get; set; }

        public string BoreholeId { get; set; }

        public string AnnotationGroupId { get; set; }

        public string DefinitionId { get; set; }

        public string Description { get; set; }

        public double StartDepth { get; set; }

        public double EndDepth { get; set; }

        /// <summary>
        /// A new, unsaved annotation (no _id, no depths) carrying this one's group, borehole,
        /// definition and description.
        /// </summary>
        public AnnotationInstance CreateMetadataCopy()
        {
            return new AnnotationInstance
            {
                ProjectId = ProjectId,
                BoreholeId = BoreholeId,
                AnnotationGroupId = AnnotationGroupId,
                DefinitionId = DefinitionId,
                Description = Description
            };
        }
    }
}
