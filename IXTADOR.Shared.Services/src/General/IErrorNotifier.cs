namespace IXTADOR.Shared.Services.General
{
    /// <summary>
    /// Represents a class that notifies the user of exceptions
    /// </summary>
    public interface IErrorNotifier
    {
        /// <summary>
        /// The user will be shown an error alert message containing the message and title.
        /// </summary>
        /// <param name="message">Detail of the error that will be presented to the user.</param>
        /// <param name="title">The title of the alert that will be presented to the user.</param>
        void ShowError(string message, string title);
    }
}
