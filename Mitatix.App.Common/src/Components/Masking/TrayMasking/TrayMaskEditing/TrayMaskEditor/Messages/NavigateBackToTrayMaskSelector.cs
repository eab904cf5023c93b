/*
 * Message that completes leaving the editor for a borehole. Its borehole id is exposed through
 * IBoreholeSpecific, and both editing reducers reset on it.
 */
namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.TrayMaskEditor.Messages
{
   using Mitatix.App.Common.Redux;
   using ProjectFinder.Project.Mosaic.Messages;

   public class NavigateBackToTrayMaskSelector : Message, IBoreholeSpecific
   {
      public const string Type = "NavigateBackToTrayMaskSelector";

      public NavigateBackToTrayMaskSelector(string boreholeId) : base(Type)
      {
         BoreholeId = boreholeId;
      }

      public string BoreholeId { get; }
   }
}
