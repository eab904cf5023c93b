using IXTADOR.Shared.Services.General.Colour;

namespace IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects
{
    public class AnnotationDefinition
    {
        public string _id { get; set; }
        public string ProjectId { get; set; }
        public string Pattern { get; set; }
        public IPolymorphicColour PatternColour { get; set; }
    }
}
