/*
 * Reducer for the tray mask editing selector that tracks a box lock fetch and the error and info
 * text shown around it. Reduce mutates the given state in place and returns that same instance, so
 * callers share one object across messages. A lock fetch moves through Started (info text set,
 * lock cleared), then Success (lock stored) or Failed (error text from the exception). Handled
 * messages stamp LastChange with local time. Navigating back or a load error also clear the lock
 * data.
 */
using System;
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.Messages;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.TrayMaskEditor.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.Masking.Locks.Messages;
using IXTADOR.Shared.Services.General.Extensions;

namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing
{
   public class TrayMaskEditingSelectorState
   { 
      public string ErrorMessage { get; set; }
      public string InfoMessage { get; set; }
      public DateTime LastChange { get; set; }
      public IBoxLockData LockData { get; set; }
      public static TrayMaskEditingSelectorState Reduce(TrayMaskEditingSelectorState inputState, Message message)
      {

         // Runs before the switch for every message, so an error survives only until the next
         // message of any type is reduced. Unhandled types change nothing else, not even
         // LastChange.
         inputState.ErrorMessage = null;
         switch (message.MessageType)
         {
            case SelectTrayMaskEditing.Type:
               {
                  var action = message.To<SelectTrayMaskEditing>();
                  inputState.LastChange = DateTime.Now;
                  inputState.LockData = null;
                  inputState.ErrorMessage = null;
                  inputState.InfoMessage = null;
                  break;
               }

            case StopTrayMaskEditing.Type:
               {
                  var action = message.To<StopTrayMaskEditing>();
                  inputState.LastChange = DateTime.Now;
                  break;
               }

            case FetchBoxMaskLockSuccess.Type:
               {
                  var action = message.To<FetchBoxMaskLockSuccess>();
                  inputState.LockData = action.LockData;
                  inputState.ErrorMessage = null;
                  inputState.InfoMessage = null;
                  inputState.LastChange = DateTime.Now;
                  break;
               }
            case FetchBoxMaskLockFailed.Type:
               {
                  var action = message.To<FetchBoxMaskLockFailed>();
                  // NiceMessage turns the failure exception into display text; no lock data is
                  // kept after a failed fetch.
                  inputState.ErrorMessage = action.Exception.NiceMessage();
                  inputState.LockData = null;
                  inputState.InfoMessage = null;
                  inputState.LastChange = DateTime.Now;
                  break;
               }
            case FetchBoxMaskLockStarted.Type:
               {
                  var action = message.To<FetchBoxMaskLockStarted>();
                  inputState.LockData = null;
                  inputState.ErrorMessage = null;
                  // The info text comes from the Started message and stays until Success, Failed,
                  // a new selection or a navigation back clears it.
                  inputState.InfoMessage = action.InfoMessage;
                  inputState.LastChange = DateTime.Now;
                  break;
               }



            case NavigateBackToTrayMaskSelector.Type:
               {
                  inputState.LockData = null;
                  inputState.ErrorMessage = null;
                  inputState.InfoMessage = null;
                  inputState.LastChange = DateTime.Now;
                  break;
               }

            case ErrorLoadingTrayMaskEditor.Type:
               {

                  inputState.LockData = null;
                  var action = message.To<ErrorLoadingTrayMaskEditor>();
                  // Set after the top-of-method reset, so this error is what remains visible after
                  // this message.
                  inputState.ErrorMessage = action.ErrorMessage;
                  inputState.LockData = null;
                  inputState.InfoMessage = null;
                  inputState.LastChange = DateTime.Now;
                  break;

               }

            // Clears the error and the lock data but leaves InfoMessage as it was.
            case ClearTrayMaskEditingError.Type:
               {
                  inputState.ErrorMessage = null;
                  inputState.LockData = null;
                  inputState.LastChange = DateTime.Now;
                  break;
               }

         }
         return inputState;
      }


   }
}
