using System.Collections.Generic;

namespace IXTADOR.Shared.Services.Lithology.DataTransferObject
{
    /// <summary>
    /// Posted by mitatix, used by server for this output class.
    /// </summary>
    public class CoreLogTypeHolder
    {
        /// <summary>
        /// Typed by interface, so deserializing needs the ObjectType discriminator to pick RockType
        /// or CoreLogItemDTO.
        /// </summary>
        public IEnumerable<ICoreLogItem> Items { get; set; }

        /// <summary>
        /// Lower-case name matches the posted JSON field.
        /// </summary>
        public string projectId { get; set; }
    }
}
