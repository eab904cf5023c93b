/*
 * Declares synchronous lookups that map one name-or-code string to a mineral colour or a core-log
 * item, plus calls that return minerals and core-log items as lists.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace IXTADOR.Shared.Services.Mineral
{
    public interface IMineralColorResolver
    {
        IMineralColour ResolveColor(string nameOrCode);

        ICoreLogItem ResolveCoreLogItem(string nameOrCode);

        List<IMineralColour> GetMinerals();

        List<ICoreLogItem> GetCoreLogItems();
    }
}
