/*
 * Public exception type whose only content is the caller-supplied message, with no extra data.
 */
using System;

namespace Mitatix.App.Common.General.Exceptions
{
    public class NoMineralClassMappingForFilterException : Exception
    {
        public NoMineralClassMappingForFilterException(string message) : base(message)
        {
        }
    }
}
