/*
 * Message whose constructor builds `ErrorMessage`: a heading line, then "box" if `boxId` is null
 * and "borehole" if `boreholeId` is null. For example, when only `boxId` is null, the text is the
 * heading, a line break, then "box". Handlers must match the type value
 * "ErrorLoadingBoxMaskEditor", which differs from the class name.
 */
using System.Text;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.TrayMaskEditor.Messages
{
    public class ErrorLoadingTrayMaskEditor : Message
    {
        public const string Type = "ErrorLoadingBoxMaskEditor";

        public ErrorLoadingTrayMaskEditor(string boxId, string boreholeId)
            : base(Type)
        {
            var strBuilder = new StringBuilder();
            strBuilder.AppendLine("Something went wrong loading:");

            if (boxId == null)
            {
                strBuilder.Append("box");
            }
            if (boreholeId == null)
            {
                strBuilder.Append("borehole");
            } 
            ErrorMessage = strBuilder.ToString();
        }

        public string ErrorMessage { get;private set; }
    }
}
