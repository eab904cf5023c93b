/*
 * Carries a type key, a name and a Shared flag.
 */
namespace IXTADOR.Shared.Services.Lithology.DataTransferObject
{
    public class ShareProjectLogsDTO
    {
        public string TypeKey { get; set; }
        public bool Shared { get; set; }
        public string Name { get; set; }
    }
}
