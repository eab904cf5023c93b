using System;

namespace Mitatix.App.Common.Components
{
    /// <summary>
    /// Result UI Model
    /// </summary>
    public class UIResultModel
    {
        /// <summary>
        /// Initialize prompt
        /// </summary>
        /// <param name="message">prompt message</param>
        /// <param name="title">prompt title</param>
        public UIResultModel(string message, string title = null, Action action = null)
        {
            // Any explicitly built result asks for a prompt; title and action may stay null.
            Message = message;
            Title = title;
            ConfirmAction = action;
            Prompt = true;
        }

        /// <summary>
        /// Only NoPrompt uses this, leaving Prompt false and every other member null.
        /// </summary>
        private UIResultModel()
        {

        }

        /// <summary>
        /// Prompt returns True or prompt has not shown 
        /// </summary>
        public bool Prompt { get; }
        /// <summary>
        /// prompt title
        /// </summary>
        public string Title { get; }
        /// <summary>
        /// promt message
        /// </summary>
        public string Message { get; }
        /// <summary>
        /// Action to execut after prompt
        /// </summary>
        public Action ConfirmAction { get; }
        /// <summary>
        /// No prompt
        /// </summary>
        public static UIResultModel NoPrompt
        {
            // A new instance is returned on every access, so two NoPrompt values are never
            // reference-equal.
            get
            {
                return new UIResultModel();
            }
        }
    }
}
