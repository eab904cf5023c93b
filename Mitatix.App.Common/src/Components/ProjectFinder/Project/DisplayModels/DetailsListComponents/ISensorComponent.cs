/*
 * Exposes two sensor title sequences for a details list component: AllSensors, and a separate
 * Sensors sequence.
 */
using IXTADOR.Shared.Services;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.DetailsListComponents
{
    public interface ISensorComponent
    {
        IEnumerable<ISensorTitle> AllSensors { get; }

        IEnumerable<ISensorTitle> Sensors { get; }
    }
}
