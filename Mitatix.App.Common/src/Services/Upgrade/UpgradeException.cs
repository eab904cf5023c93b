/*
 * Raised when a data upgrade fails. It either names the from and to versions or wraps another
 * exception and appends that exception's message.
 */
using System;

namespace Mitatix.App.Common.Services.Upgrade
{
    public class UpgradeException : Exception
    {
        public UpgradeException(string fromVersion, string toVersion)
            : base("Upgrading from data version " + fromVersion + " to " + toVersion + " failed.")
        {
        }

        public UpgradeException(Exception innerException)
            : base(
                "An unknown error occurred while upgrading, see inner exception for details. " +
                innerException.Message, innerException)
        {
        }
    }
}
