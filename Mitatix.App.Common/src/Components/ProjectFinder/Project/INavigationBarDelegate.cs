using System;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    /// <summary>
    /// Allows implementors to intercept when the user wants to navigate away
    /// from a certain workarea.
    /// </summary>
    public interface INavigationBarDelegate
    {
        /// <summary>
        /// Tells the delegate the user wants to close the project and
        /// gives some action to take when the close is accepted.
        /// </summary>
        /// <param name="willCloseAccepted">The action to take if the close is accepted.</param>
        void WillCloseProject(Action willCloseAccepted);

        /// <summary>
        /// Tells the delegate the user wants to close the borehole and
        /// gives some action to take when the close is accepted.
        /// </summary>
        /// <param name="willCloseAccepted">The action to take if the close is accepted.</param>
        void WillCloseBorehole(Action willCloseAccepted);

        /// <summary>
        /// Tells the delegate the user wants to close the box and
        /// gives some action to take when the close is accepted.
        /// </summary>
        /// <param name="willCloseAccepted">The action to take if the close is accepted.</param>
        void WillCloseBox(Action willCloseAccepted);
    }
}
