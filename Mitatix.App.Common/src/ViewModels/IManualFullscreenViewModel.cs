/*
 * Write-only hooks: callers hand in the actions that trigger and dismiss full screen.
 */
using System;

namespace Mitatix.App.Common.ViewModels
{
    public interface IManualFullscreenViewModel
    {
        Action TriggerFullscreen { set; }
        Action DismissFullscreen { set; }
    }
}
