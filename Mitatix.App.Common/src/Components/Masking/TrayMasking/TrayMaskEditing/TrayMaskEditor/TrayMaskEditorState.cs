/*
 * Reducer holding the three flags the editor view model reads to decide whether leaving needs a
 * confirmation prompt. Reduce mutates and returns the same instance. Auto-save and upload messages
 * track unsaved work. The back, discard, resume and navigate-back messages drive a small cycle: a
 * back request sets GoBackRequested; discard also clears unsaved changes and the completeness
 * concern; navigating back resets both request and concern.
 */
namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.TrayMaskEditor
{
   using Mitatix.App.Common.Redux;

   using Locks.Messages;

   using IXTADOR.Shared.Services.Quality;

   using Services.AutoSave.Messages;
   using Services.MaskProductUploader.Messages;

   public class TrayMaskEditorState
   {
      public bool HasUnsavedChanges { get; internal set; }
      /// <summary>
      /// Starts true so an incomplete core mask blocks leaving without a prompt; only a discard
      /// turns it off, and navigating back restores it.
      /// </summary>
      public bool CareAboutComplete { get; private set; } = true;
      public bool GoBackRequested { get; internal set; }

      public static TrayMaskEditorState Reduce(TrayMaskEditorState inputState, Message message)
      {
         switch (message.MessageType)
         {
            case FetchBoxMaskLockSuccess.Type:
               {
                  var action = message.To<FetchBoxMaskLockSuccess>();
                  break;
               }

            case Messages.NavigateBackToTrayMaskSelector.Type:
            {
                  // Resetting here lets the next editing session start with no pending back
                  // request.
                  inputState.GoBackRequested = false;
                  inputState.CareAboutComplete = true;
                  break;
            }

            case Messages.DiscardChangesToTrayMask.Type:
            {
                  inputState.HasUnsavedChanges = false;
                  // Turning this off lets the view model exit even when the mask is incomplete,
                  // since the user chose to discard.
                  inputState.CareAboutComplete = false;
               inputState.GoBackRequested = true;
               break;
            }

            case Messages.GoBackToTrayMaskEditingSelectorRequest.Type:
            {
                  var action = message.To<Messages.GoBackToTrayMaskEditingSelectorRequest>();
                  inputState.GoBackRequested = true;
               break;
            }

            case Messages.ResumeEditingOnTrayMask.Type:
            {
                 inputState.GoBackRequested = false;
               break;
            }

            case FileAutoSaved.Type:
            {
               var action = message.To<FileAutoSaved>();
               // An auto-save means local edits exist that have not yet been uploaded.
               inputState.HasUnsavedChanges = true;
               break;
            }

            case FileUploaded.Type:
            {
               var action = message.To<FileUploaded>();
               // A completed upload means the saved work is no longer at risk.
               inputState.HasUnsavedChanges = false;
               break;
            }
         }

         return inputState;
      }
   }
}
