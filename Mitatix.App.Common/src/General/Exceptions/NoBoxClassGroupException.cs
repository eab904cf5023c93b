/*
 * Internal exception type that carries only the message passed to its constructor.
 */
using System;

namespace Mitatix.App.Common.General.Exceptions
{
    class NoBoxClassGroupException : Exception
    {
        public NoBoxClassGroupException(string message) : base(message)
        {
        }
    }
}
