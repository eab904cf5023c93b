/*
 * A view model that exposes main and collapsed actions as observable lists of objects.
 * ActionsChanged is a settable callback, and StaysOpen is read-only.
 */
using System;
using System.Collections.ObjectModel;

namespace Mitatix.App.Common.ViewModels
{
    public interface IActionableViewModel
    {
        ObservableCollection<object> MainActions { get; }
        ObservableCollection<object> CollapsedActions { get; }
        Action ActionsChanged { get; set; }
        bool StaysOpen { get; }
    }
}
