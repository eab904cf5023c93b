/*
 * Declares two delegate shapes for box selection filters: a synchronous test of one box, and an
 * asynchronous, cancellable setup step for one borehole.
 */
using IXTADOR.Shared.Services.Authentication;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Filters
{
    public delegate bool FilterFunction(AppState appState, IAuthenticationContext authenticationContext, string boxId);

    public delegate Task FilterInitializeFunction(AppState appState, string boreholeId, CancellationToken cancelationToken);
}
