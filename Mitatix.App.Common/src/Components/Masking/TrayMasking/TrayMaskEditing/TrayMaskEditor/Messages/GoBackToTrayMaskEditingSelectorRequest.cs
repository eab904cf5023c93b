/*
 * Message carrying the borehole id from the editor's back command. The editor reducer turns it
 * into GoBackRequested.
 */
namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.TrayMaskEditor.Messages
{
   using Mitatix.App.Common.Redux;

   public class GoBackToTrayMaskEditingSelectorRequest : Message
   {
      public const string Type = "GoBackToBoxMaskEditorRequest";

      public GoBackToTrayMaskEditingSelectorRequest(string boreholeId) : base(Type)
      {
         BoreholeId = boreholeId;
      }

      public string BoreholeId { get; internal set; }
   }
}
