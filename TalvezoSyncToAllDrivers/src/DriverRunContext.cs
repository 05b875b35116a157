/*
 * Carries the settings for one driver run, and the result of a connection test, in serializable
 * classes so they can be copied into a driver's AppDomain and back. The BeforeRun and Diagnostics
 * fields are not serialized and have to be set again on the receiving side. Proxy settings travel
 * as plain values and become an IWebProxy through Resolve.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Talvezo.SyncToAll.Drivers
{
    [Serializable]
    public sealed class DriverRunContext
    {
        public int DataQueryId;
        public int FileBoxId;
        public string DataQueryName;
        public string RenderedQuery;
        public string ConnectionString;
        public string ConnectionConfigJson;
        // The proxy the run was configured with, carried as values because an
        // IWebProxy cannot cross an AppDomain boundary.
        public DriverProxySettings Proxy;
        [NonSerialized] public Action BeforeRun;
        [NonSerialized] public IDriverDiagnostics Diagnostics;
    }

    [Serializable]
    public sealed class DriverProxySettings
    {
        public bool UseProxy;
        public bool BypassProxy;
        public string Url;
        public string[] BypassAddresses;
        public string UserName;
        public string Password;

        /// <summary>
        /// BypassProxy takes precedence over UseProxy. It builds a proxy that skips local addresses
        /// and the bypass list, and it carries no credentials. UseProxy adds credentials only when
        /// a user name is given. When neither flag is set, or the settings are null, the system
        /// proxy is returned.
        /// </summary>
        public static System.Net.IWebProxy Resolve(DriverProxySettings settings)
        {
            if (settings != null && settings.BypassProxy)
            {
                return new System.Net.WebProxy(settings.Url, true, settings.BypassAddresses);
            }

            if (settings != null && settings.UseProxy)
            {
                var credentials = string.IsNullOrWhiteSpace(settings.UserName)
                    ? null
                    : new System.Net.NetworkCredential(settings.UserName, settings.Password);
                return new System.Net.WebProxy(settings.Url, true, null, credentials);
            }

            return System.Net.WebRequest.GetSystemWebProxy();
        }
    }

    // What a connection test found out about the remote system.
    [Serializable]
    public sealed class TestConnectionResult
    {
        public bool Success;
        public string Error;
        public string InfoJson;
    }
}
