using IXTADOR.Shared.Services.General.Colour;

namespace IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects
{
    /// <summary>
    /// One entry of an annotation group's schema: a named, coloured (and optionally patterned)
    /// kind of annotation.
    /// </summary>
    public class AnnotationDefinition
    {
        public string _id { get; set; }

        public string ProjectId { get; set; }

        public string AnnotationGroupId { get; set; }

        public AnnotationTypeEnum AnnotationType { get; set; }

        public string Name { get; set; }

        public string ShortCode { get; set; }

        public IPolymorphicColour Colour { get; set; }

        /// <summary>
        /// File name of the fill pattern; null for a plain fill.
        /// </summary>
        public string Pattern { get; set; }

        public IPolymorphicColour PatternColour { get; set; }

        public int Order { get; set; }

        /// <summary>
        /// A copy for another group's schema: the same kind, look and order, without the id,
        /// project and group that tie this definition to its own group.
        /// </summary>
        public AnnotationDefinition CopySchema()
        {
            return new AnnotationDefinition
            {
                AnnotationType = AnnotationType,
                Name = Name,
                ShortCode = ShortCode,
                Colour = Colour,
                Pattern = Pattern,
                PatternColour = PatternColour,
                Order = Order
            };
        }
    }
}
