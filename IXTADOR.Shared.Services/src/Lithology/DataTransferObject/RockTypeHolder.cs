/*
 * The Items wrapper that RockTypeReadModel sends and receives for rock types.
 */
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.Lithology.DataTransferObject
{
    public class RockTypeHolder
    {
        public IEnumerable<RockType> Items { get; set; }
    }
}
