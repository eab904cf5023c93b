/*
 * Describes one core log entry as a polymorphic JSON object: id, title, short code, base and
 * pattern colours as ints, a pattern and a visibility flag.
 */
using IXTADOR.Shared.Services.General.Parsing;

namespace IXTADOR.Shared.Services.Lithology.DataTransferObject
{
    public interface ICoreLogItem : IPolymorphicJsonObject
    {
        string _id { get; set; }
        string Title { get; set; }
        string ShortCode { get; set; }
        int BaseColour { get; set; }
        int PatternColour { get; set; }
        string Pattern { get; set; }
        bool Visible { get; set; }
    }
}
