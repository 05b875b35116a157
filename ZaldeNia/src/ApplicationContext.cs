/*
 * Supplies the host context: fixed service, database and registry names, per-machine keys, and the
 * REST client used for server calls. Init runs the base setup, then UpdateHttpAuth builds the URL
 * set, session cookies, default headers and optional proxy from the settings, and then creates the
 * cache directory. UpdateHttpAuth can be called again later to replace the client when the
 * settings change.
 */
using WELRAREX;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.WinUtils;
using RestSharp;
using Talvezo.DotNet.Utils;
using SyncInterfaces.Models;
using SyncInterfaces.Urls;
using System;
using System.IO;
using System.Net;
using Talvezo.DotNet.Utils.RestSharp;

namespace ZaldeNia
{
    public class ApplicationContext : WELRAREX.ContextBase
    {
        public override string ServiceName => "DRFileSyncApp.exe";
        public override string ServiceExeName => ServiceName;
        public override string ApplicationName => "Fabrikam Sync App";
        public override string DeviceType => "Addin";
        public override string LocalDBFileName => "SyncApp.sqlite";
        public override string SyncAppDotNetConfig => "DRFileSyncApp.exe.config";

        public override string RegPath => @"HKEY_LOCAL_MACHINE\SOFTWARE\Fabrikam Sync App";
        /// <summary>
        /// Combines the machine GUID, host name and user name, for example "{guid}_HOST_user", so
        /// two users on the same machine get different keys.
        /// </summary>
        public override string MachineKey => $"{SystemUtils.MachineGuid}_{NetUtils.HostName}_{System.Environment.UserName}";
        public override string MachineKeyOld => $"{NetUtils.HostName}_{System.Environment.UserName}";

        /// <summary>
        /// Uses the older key without the machine GUID, so for host HOST and user "user" the pipe
        /// name is "drsyncpipe1_HOST_user".
        /// </summary>
        public override string PipeName => $"drsyncpipe1_{MachineKeyOld}";

        public override string AppStoragePath => Path.Combine(DirectoryUtils.CurrentUserFolderPath(), ApplicationName);

        public override bool Init(ConfigSettings configSettings)
        {
            base.Init(configSettings);
            UpdateHttpAuth(configSettings);
            // Runs after UpdateHttpAuth, and CreateDirectory does nothing if the folder already
            // exists.
            Directory.CreateDirectory(CacheDir);
            return true;
        }

        public override CookieCollection GetCookieCollection(ConfigSettings configSettings = null)
        {
            CookieCollection cookies = new CookieCollection();

            // With no argument, the context's current ConfigSettings is used.
            if (configSettings == null)
            {
                configSettings = ConfigSettings;
            }

            // Each cookie is added only when its value is non-blank and is scoped to the host part
            // of the Host URL; with neither value set, the collection is empty.
            if (!string.IsNullOrWhiteSpace(configSettings.CsrfToken))
            {
                cookies.Add(new Cookie("csrftoken", configSettings.CsrfToken) { Domain = NetUtils.GetHostFromUrl(configSettings.Host) });
            }

            if (!string.IsNullOrWhiteSpace(configSettings.SessionId))
            {
                cookies.Add(new Cookie("sessionid", configSettings.SessionId) { Domain = NetUtils.GetHostFromUrl(configSettings.Host) });
            }

            return cookies;
        }

        /// <summary>
        /// Update Http clients with new authentication and headers
        /// </summary>
        public override void UpdateHttpAuth(ConfigSettings configSettings)
        {
            _configSettings = configSettings;
            // Null settings clear both the client and the URLs, so later calls find no client.
            if (_configSettings == null)
            {
                _restClient = null;
                _urls = null;
                return;
            }

            //Create new rest clients with new configuration
            _urls = new Urls(MachineKey) { Host = _configSettings.Host };

            CookieContainer m = new CookieContainer();
            // The Host string must be an absolute URI, or the Uri constructor throws before the
            // client is replaced.
            m.Add(new Uri(ConfigSettings.Host), GetCookieCollection());
            _restClient = new RestClientEx(ConfigSettings.Host)
            {
                LogCalls = LogRestClientCalls,
                CookieContainer = m,
                OperationsNotify = this.OperationsNotify
            };
            _restClient.AddDefaultHeader("X-CSRFToken", ConfigSettings.CsrfToken);
            _restClient.AddDefaultHeader("referer", ConfigSettings.Host);
            _restClient.AddDefaultHeader("X-DR-Client", "addin");
            // A copy is changed and assigned back so the default trace format is stored through
            // the RequestSettings setter; a format that is already set is kept.
            if (string.IsNullOrWhiteSpace(RequestSettings.RestRequestTraceFormat))
            {
                var requestSettings = RequestSettings;
                requestSettings.RestRequestTraceFormat = "midalor-{0}";
                RequestSettings = requestSettings;
            }

            if (ConfigSettings.UseProxy)
            {
                _restClient.Proxy = GetProxy();
            }

            // The handler provider is created once and reused on later calls.
            if (_httpMessageHandlerProvider == null)
            {
                _httpMessageHandlerProvider = new HttpHandlerProvider();
            }
        }
    }
}
