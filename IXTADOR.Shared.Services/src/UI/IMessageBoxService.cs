/*
 * Describes a message box: each Show overload adds one more option in turn (caption, buttons,
 * icon, then default result), and every overload returns a DialogResult.
 */
namespace IXTADOR.Shared.Services.UI
{
    /// <summary>
    /// The values are set by hand and are not in sequence: YesNoCancel is 3 and YesNo is 4. Any
    /// conversion to or from an integer must use these exact numbers.
    /// </summary>
    public enum DialogButton
    {
        OK = 0x00000000,
        OkCancel = 0x00000001,
        YesNo = 0x00000004,
        YesNoCancel = 0x00000003
    }
    
    public enum DialogIcon
    {
        None = 0x00000000,
        Error = 0x00000010,
        Question = 0x00000020,
        Warning = 0x00000030,
        Information = 0x00000040
    }
    
    public enum DialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }
    
    public interface IMessageBoxService
    {
        DialogResult Show(string messageBoxText);

        DialogResult Show(string messageBoxText, string caption);
        
        DialogResult Show(string messageBoxText, string caption, DialogButton button);
        
        DialogResult Show(string messageBoxText, string caption, DialogButton button, DialogIcon icon);
        
        DialogResult Show(string messageBoxText, string caption, DialogButton button, DialogIcon icon,
            DialogResult defaultResult);
    }
}
