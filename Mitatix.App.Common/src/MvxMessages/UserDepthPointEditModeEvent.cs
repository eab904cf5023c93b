/*
 * Tells subscribers, for one borehole, whether depth-point editing is allowed and whether it is
 * active now.
 */
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.MvxMessages
{
    public class UserDepthPointEditModeEvent : MvxMessage
    {
        public UserDepthPointEditModeEvent(object sender, string boreholeId, bool canEdit, bool currentlyEditing) : base(sender)
        {
            BoreholeId = boreholeId;
            CanEdit = canEdit;
            CurrentlyEditing = currentlyEditing;
        }

        public string BoreholeId { get; private set; }
        public bool CanEdit { get; private set; }
        public bool CurrentlyEditing { get; private set; }
    }
}
