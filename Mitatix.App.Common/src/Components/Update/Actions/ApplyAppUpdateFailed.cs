/*
 * Carries the exception from a failed update attempt to the reducer, which stores it on
 * ApplyUpdate as a download error.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Update.Actions
{
    public class ApplyAppUpdateFailed : Message
    {
        public const string Type = "ApplyAppUpdateFailed";
        
        public Exception Exception { get; }

        public ApplyAppUpdateFailed(Exception ex) : base(Type)
        {
            Exception = ex;
        }
    }
}
