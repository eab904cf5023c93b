/*
 * Static factories that build the Redux messages used by the tray mask editor view model. Most
 * wrap a message constructor directly. ViewBoxAuditHistory and RotateBox pass through to the audit
 * trail and box rotation creators.
 */
namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.TrayMaskEditor.Messages
{
   using Redux;
   using AuditTrail.Messages;
   using RotateCore = BoxRotation.ActionCreator;

   public class ActionCreator
   {
      public static Message GoBackToBoxMaskEditingSelectorRequest(string boreholeId)
      {
         return new GoBackToTrayMaskEditingSelectorRequest(boreholeId);
      }

      public static Message ErrorLoadingBoxMaskEditor(string boxId, string boreholeId)
      {
         return new ErrorLoadingTrayMaskEditor(boxId, boreholeId);
      }

      public static Message DiscardChangesToBoxMask()
      {
         return new DiscardChangesToTrayMask();
      }

      public static Message ResumeEditingOnBoxMask()
      {
         return new ResumeEditingOnTrayMask();
      }

       /// <summary>
       /// Produces NavigateBackToTrayMaskSelector, which both the editor reducer and the selector
       /// reducer reset their state on.
       /// </summary>
       public static Message CancelBoxMaskEditor(string boreholeId)
       {
           return new NavigateBackToTrayMaskSelector(boreholeId);
       }

      /// <summary>
      /// The component is passed along with the box id to the audit trail creator.
      /// </summary>
      public static Message ViewBoxAuditHistory<T>(MvxComponent<T> component, string boxId)
      {
         return AuditTrail.Messages.ActionCreator.ViewBoxAuditHistory(component, boxId);
      }

      public static Message RotateBox(string boxId, int rotation) =>
                BoxRotation.ActionCreator.RotateBox(boxId, rotation);

      internal static Message CloseHistoryView() => new CloseAuditTrailView();
   }
}
