/*
 * A body holding only an _id value.
 */
using IXTADOR.Shared.Services.DataTransferObjects;

namespace IXTADOR.Shared.Services.Lithology.DataTransferObject
{
    public class IdDTO
    {
        public string _id { get; set; }
    }
}
