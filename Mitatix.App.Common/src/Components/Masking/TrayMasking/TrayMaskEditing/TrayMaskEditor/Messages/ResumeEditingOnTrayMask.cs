/*
 * Message sent when the user dismisses the leave prompt; the editor reducer then clears
 * GoBackRequested.
 */
namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.TrayMaskEditor.Messages
{
   using Mitatix.App.Common.Redux;

   public class ResumeEditingOnTrayMask : Message
   {
      public const string Type = "ResumeEditingOnBoxMask";

      public ResumeEditingOnTrayMask() : base(Type)
      {
      }
   }
}
