// Stand-in for MvvmCross's trace (MvvmCross is not served by any registry here), written from
// Mitatix.App.Common's one call: Trace(MvxTraceLevel.Diagnostic, tag, message).
namespace MvvmCross.Platform.Platform
{
    public enum MvxTraceLevel
    {
        Diagnostic
    }

    public interface IMvxTrace
    {
        void Trace(MvxTraceLevel level, string tag, string message);
    }

    /// <summary>Writes each trace as one line on the standard output.</summary>
    public class MvxTrace : IMvxTrace
    {
        public void Trace(MvxTraceLevel level, string tag, string message)
        {
            System.Console.WriteLine($"{level} {tag}: {message}");
        }
    }
}
