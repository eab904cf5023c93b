/*
 * A hosted website that is started with Start and torn down through Dispose.
 */
using System;

namespace Mitatix.App.Common.Services
{
    public interface IWebsiteHost : IDisposable
    {
        void Start();
    }
}
