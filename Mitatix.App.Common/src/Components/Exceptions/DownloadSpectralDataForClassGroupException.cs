/*
 * Wraps several failures, each keyed by a string, into one exception whose message lists every
 * entry; the dictionary itself stays available through Exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Extensions;

namespace Mitatix.App.Common.Components.Exceptions
{
    public class DownloadSpectralDataForClassGroupException : Exception
    {
        public Dictionary<string, Exception> Exceptions { get; }

        public DownloadSpectralDataForClassGroupException(Dictionary<string, Exception> exceptions) : base(exceptions.GetExceptionMessage())
        {
            Exceptions = exceptions;
        }
    }    

    public static class DownloadSpectralDataForClassGroupExceptionExtensions
    {
        public static string GetExceptionMessage(this Dictionary<string, Exception> exceptions)
        {
            StringBuilder err = new StringBuilder();
            exceptions.ForEach(kvp =>
            {
                // Entries a with message timeout and b with message missing give two lines, a:
                // timeout and b: missing, each ending in a newline; an empty dictionary gives an
                // empty message.
                err.Append(kvp.Key + ": " + kvp.Value.Message + Environment.NewLine);
            });
            return err.ToString();
        }
    }
}
