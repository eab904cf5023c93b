/*
 * Declares the contract through which boundary views read one borehole's boundary and schema
 * items, load state and errors, and push edits back. The file also declares a factory that builds
 * a provider either for an explicit project and borehole or for the current context.
 */
using Mitatix.App.Common.Components.BoundaryData.ViewModels;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using MvvmCross.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Mitatix.App.Common.Components.BoundaryData
{
    public interface IBoundaryDataProvider
    {
        double Opacity { get; }

        string ProjectId { get; }
        string BoreholeId { get; }

        string Title { get; }
        bool HasData { get; }
        bool IsEditing { get; }
        DateTime ChangedDate { get; }
        Exception LoadException { get; }

        IEnumerable<CrossReportDisplayItem> Boundaries { get; }

        IEnumerable<SchemaDisplayItem> SchemaItems { get; }

        Action<IMvxViewModel> ShowDialogAction { get; set; }

        void Refresh();

        void Disconnect();

        void ShowProperties(CrossReportDisplayItem item);

        /// <summary>
        /// The result of zone creation comes back through createdAction, not a return value, so
        /// callers must wait for that callback before acting on the outcome.
        /// </summary>
        void CreateZone(double from, double to, Action<bool> createdAction);

        void BulkUpdate(IEnumerable<CrossReportDisplayItem> toInsert, IEnumerable<CrossReportDisplayItem> toUpdate, IEnumerable<CrossReportDisplayItem> toDelete);
        void HoverAtDepth(double depth);
    }

    public interface IBoundaryDataProviderFactory
    {
        IBoundaryDataProvider GetProvider(BoundaryViewConfig config, string projectId, string boreholeId);

        IBoundaryDataProvider GetProviderForCurrentContext(BoundaryViewConfig config);
    }
}
