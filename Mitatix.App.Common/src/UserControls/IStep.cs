/*
 * A pausable view-model step in a sequence. Navigation reaches the step as callbacks: HandleNext
 * and HandleBack get an Action, and HandleJump gets an Action<IStep> plus the target step. Labels
 * and flags drive the next and back buttons.
 */
using System;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.UserControls
{
    public interface IStep : IMvxViewModel, IPausable
    {
        string Label { get; }
        int Index { get; }
        void HandleNext(Action next);
        void HandleBack(Action back);
        void HandleJump(Action<IStep> jump, IStep step);
        void HandleDone();
        bool ShowNext { get; }
        bool ShowBack { get; }
        string NextText { get; }
        string BackText { get; }
        bool IsSelected { get; set; }
        bool IsBusy { get; set; }
    }
}
