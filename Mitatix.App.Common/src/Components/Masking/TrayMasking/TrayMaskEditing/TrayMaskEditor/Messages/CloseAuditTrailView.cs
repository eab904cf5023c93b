/*
 * Parameterless message dispatched by the editor's close-history command and identified by its
 * Type string.
 */
using System;
using Mitatix.App.Common.Redux;
namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.TrayMaskEditor.Messages
{
   public class CloseAuditTrailView : Message
   {
      public const string Type = "CloseAuditTrailView";
      public CloseAuditTrailView() : base(Type)
      {
      }
   }
}
