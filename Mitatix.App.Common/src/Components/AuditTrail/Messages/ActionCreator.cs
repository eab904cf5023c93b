/*
 * Builds the audit trail store messages. Their dependencies are resolved from the MvvmCross
 * container when each message is created, so callers pass only the box id and, for viewing, the
 * hosting component.
 */
using IXTADOR.Shared.Services.AuditTrail;
using Mitatix.App.Common.Components.AuditTrail.Actions;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.AuditTrail.Messages
{
    public static class ActionCreator
    {
        public static Message FetchBoxAuditHistory(string boxId)
        {
            var boxAuditTrailRetriever = Mvx.Resolve<IAuditTrailRetriever<BoxAuditTrail>>();
            return new FetchBoxAuditTrail(boxId, boxAuditTrailRetriever);
        }

        public static Message ViewBoxAuditHistory<T>(MvxComponent<T> component, string boxId)
        {
            var loader = Mvx.Resolve<IMvxViewModelLoader>();
            // A WPF Dispatcher must be registered in the container for this resolve to succeed.
            var dispatcher = Mvx.Resolve<System.Windows.Threading.Dispatcher>();

            return new ViewBoxAuditTrail<T>(component, loader, dispatcher, boxId);
        }
    }
}
