/*
 * Message that clears unsaved changes and the completeness check, then asks to go back.
 */
namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.TrayMaskEditor.Messages
{
   using Mitatix.App.Common.Redux;

   public class DiscardChangesToTrayMask : Message
   {
      public const string Type = "DiscardChangesToBoxMask";

      public DiscardChangesToTrayMask() : base(Type)
      {
      }
   }
}
