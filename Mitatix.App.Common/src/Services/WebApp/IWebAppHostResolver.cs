/*
 * Supplies the base Uri of the web app host.
 */
using System;

namespace Mitatix.App.Common.Services.WebApp
{
    public interface IWebAppHostResolver
    {
        Uri Host { get; }
    }
}
