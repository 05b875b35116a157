/*
 * Supplies this service's fixed identity values to ContextBase: names, device type, file names,
 * pipe name and registry path. It also builds the configuration the rest of the service uses. Init
 * runs base.Init and then CommonInit. CommonInit decrypts the config file found in WorkingDir and
 * fills in Host from ServerUrl when needed. It then calls UpdateHttpAuth, which rebuilds the Urls
 * object, the basic-auth RestClientEx and the auth header value from those settings. Init reports
 * false when settings or credentials are missing, but the client setup and cache directory
 * creation have already run by then.
 */
using System;
using System.IO;
using System.Net.Http.Headers;
using Talvezo.DotNet.WinUtils;
using SyncInterfaces;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.RestSharp;
using Talvezo.DotNet.Utils.XML;
using WELRAREX;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using RestSharp;
using RestSharp.Authenticators;
using SyncInterfaces.Models;

namespace VelnoFen
{
    public class ServiceContext : ContextBase
    {
        public override string ServiceName
        {
            get { return "DRFileSyncService"; }
        }

        public override string ApplicationName
        {
            get { return "Talvezo Sync"; }
        }

        public override string DeviceType
        {
            get { return "SYNC_SERVICE"; }
        }

        public override string LocalDBFileName
        {
            get { return "SyncService.sqlite"; }
        }

        public override string SyncAppDotNetConfig
        {
            get { return "DRFileSync.exe.config"; }
        }

        /// <summary>
        /// Static, so the path is read from the registry once per process and shared by all
        /// instances.
        /// </summary>
        private static String _appStoragePath;

        public override String AppStoragePath
        {
            get
            {
                if (_appStoragePath == null)
                {
                    // Registry.GetValue returns null when the key itself is absent, rather than
                    // the default, so a second fallback to the current directory follows.
                    _appStoragePath = (String) Registry.GetValue(RegPath, "InstallDir", Environment.CurrentDirectory);

                    if (_appStoragePath == null)
                        _appStoragePath = Environment.CurrentDirectory;
                }
                return _appStoragePath;
            }
        }

        public override string ServiceExeName { get { return "DRFileSync.exe"; } }

        public override string PipeName
        {
            get { return "drsyncpipeC027DE42"; }
        }

        public override string MachineKeyOld
        {
            get { return HostName; }
        }

        /// <summary>
        /// Joins the machine GUID and host name, for example "G_HOST" for GUID G on host HOST;
        /// MachineKeyOld is the host name alone.
        /// </summary>
        public override string MachineKey
        {
            get { return Talvezo.DotNet.WinUtils.SystemUtils.MachineGuid + "_" + HostName; }
        }

        public override string RegPath { get { return "HKEY_LOCAL_MACHINE\\SOFTWARE\\TalveZo Sync"; } }

        public override bool Init(ConfigSettings configSettings)
        {
            base.Init(configSettings);
            return CommonInit(configSettings);
        }

        protected bool CommonInit(ConfigSettings configSettings)
        {
            var encryptedConfig = new EncryptedConfig();

            //load Config file
            var fullConfigPath = Path.Combine(WorkingDir, ConfigFileName);
            if (File.Exists(fullConfigPath))
            {
                // Replaces the settings field with the decrypted file contents; the configSettings
                // argument is not read here.
                _configSettings = XmlUtils.Deserialize<ConfigSettings>(encryptedConfig.Read(fullConfigPath, ConfigFileNamePassword));

                // Settings that carry only ServerUrl get it copied into Host, which Urls and the
                // REST client use.
                if ((_configSettings != null) && (_configSettings.Host == null) && (_configSettings.ServerUrl != null))
                {
                    _configSettings.Host = _configSettings.ServerUrl;
                }
                
            }
            else
            {
                LogHelper.Error("Settings file not found. " + fullConfigPath);
            }

            // Runs even when the file was missing; null settings then clear the URLs and client.
            UpdateHttpAuth(ConfigSettings);

            Directory.CreateDirectory(CacheDir);

            // The cache directory is created before this check, so it exists even when false is
            // returned.
            if (ConfigSettings == null || string.IsNullOrWhiteSpace(ConfigSettings.UserName) || string.IsNullOrWhiteSpace(ConfigSettings.Password))
            {
                LogHelper.Error("Username, password or Server Url is not valid.");
                return false;
            }
            return true;
        }


        public override void UpdateHttpAuth(ConfigSettings configSettings)
        {
            _configSettings = configSettings;
            
            // Without settings, both the URLs and the REST client are cleared so that stale
            // credentials are not kept.
            if (_configSettings == null)
            {
                _urls = null;
                _restClient = null;
                return;
            }
            _urls = new Urls(MachineKey) {Host = ConfigSettings.Host};

            // A failure while building the client is logged, and _restClient keeps its previous
            // value.
            try
            {
                _restClient = new RestClientEx(ConfigSettings.Host) {
                    Authenticator = new HttpBasicAuthenticator(ConfigSettings.UserName, ConfigSettings.Password),
                    OperationsNotify = OperationsNotify,
                    Timeout = DateUtils.MillisecondsInMinute*2,
                    Proxy = GetProxy()
                };
                _restClient.AddDefaultHeader("X-DR-Client", "addin");
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, "UpdateHttpAuth", null, true);
            }

            // Sets a trace format only when none is configured; the modified copy is assigned back
            // so the setter receives it.
            if (string.IsNullOrWhiteSpace(RequestSettings.RestRequestTraceFormat))
            {
                var req = RequestSettings;
                req.RestRequestTraceFormat = "midalor-{0}";
                RequestSettings = req;
            }
            // Built from the same credentials as the client's authenticator, for requests that do
            // not go through RestClientEx.
            AuthenticationHeaderValue = new AuthenticationHeaderValue("Basic",
                GeneralUtils.GetAuthorization(ConfigSettings.UserName, ConfigSettings.Password));

        }
    }
}
