/*
 * Exposes an InputStatus that is used to give feedback on input.
 */
using Mitatix.App.Common.ViewModels;

namespace Mitatix.App.Common.ViewModels
{
    public interface IInputFeedback
    {
        InputStatus InputStatus { get; }
    }
}
