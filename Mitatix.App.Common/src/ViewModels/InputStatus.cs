/*
 * Immutable status snapshot for an input: the private constructor and setters mean one is built
 * only by the three factories, which give an error, an idle state with nothing set, or a busy
 * state with status text.
 */
namespace Mitatix.App.Common.ViewModels
{
    public class InputStatus
    {
        public string Error { get; private set; }
        public string Status { get; private set; }
        public bool IsBusy { get; private set; }

        private InputStatus()
        {
        }

        public static InputStatus Failed(string error)
        {
            return new InputStatus
            {
                Error = error,
                IsBusy = false,
                Status = null
            };
        }

        public static InputStatus Ready()
        {
            return new InputStatus
            {
                Error = null,
                IsBusy = false,
                Status = null
            };
        }

        /// <summary>
        /// Only this factory sets IsBusy true.
        /// </summary>
        public static InputStatus Busy(string status)
        {
            return new InputStatus
            {
                Error = null,
                IsBusy = true,
                Status = status
            };
        }
    }
}
