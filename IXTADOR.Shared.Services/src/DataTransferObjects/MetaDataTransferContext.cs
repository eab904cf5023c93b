/*
 * Plain settable container for a message ID, a GUID string and two integer IDs.
 */
namespace IXTADOR.Shared.Services.DataTransferObjects
{
    public class MetaDataTransferContext
    {
        public string MessageID { get; set; }
        public string GenericGUID { get; set; }
        public int PrimaryID { get; set; }
        public int SecondaryID { get; set; }
    }
}
