/*
 * Message carrying the project, borehole and editing mode. The masking layer middleware forwards
 * it first and then uses all three to configure box or core layers.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.Messages
{
    public class SelectTrayMaskEditing : Message
    {
        public const string Type = "SelectTrayMaskEditing";

        public SelectTrayMaskEditing(string projectId, string boreholeId ,NavigationState.EditingState editingState)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            EditingState = editingState;
        }

        public string BoreholeId { get; }
        public string ProjectId { get; }
        public NavigationState.EditingState EditingState { get; }
    }
}
