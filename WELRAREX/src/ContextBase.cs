using System;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using AutoMapper;
using LormeVio.DB;
using RestSharp;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Interface;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.RestSharp;
using Talvezo.DotNet.Utils.XML;
using Talvezo.DotNet.WinUtils;

namespace WELRAREX
{
    /// <summary>
    /// What every program's context shares: names and keys come from the subclass, the folders
    /// hang off AppStoragePath, and Init opens the local files database and the server log queue.
    /// The settings live in WorkingDir\ConfigFileName, encrypted (see CommitConfigFile).
    /// </summary>
    public abstract class ContextBase : IAppContext
    {
        protected ConfigSettings _configSettings;
        protected Urls _urls;
        protected RestClientEx _restClient;
        protected IHttpMessageHandlerProvider _httpMessageHandlerProvider;

        protected ContextBase()
        {
            // SyncFileConfig combines this name with every folder path it reads or writes.
            if (SyncFileConfig.INI_FILE_NAME == null)
            {
                SyncFileConfig.INI_FILE_NAME = DrIniFile;
            }
        }

        public abstract string ServiceName { get; }
        public abstract string ApplicationName { get; }
        public abstract string DeviceType { get; }
        public abstract string LocalDBFileName { get; }
        public abstract string SyncAppDotNetConfig { get; }
        public abstract string AppStoragePath { get; }
        public abstract string ServiceExeName { get; }
        public abstract string PipeName { get; }
        public abstract string MachineKey { get; }
        public abstract string MachineKeyOld { get; }

        /// <summary>
        /// Full registry key whose InstallDir value the programs start in.
        /// </summary>
        public abstract string RegPath { get; }

        public abstract void UpdateHttpAuth(ConfigSettings configSettings);

        public virtual string AppLockMutex => @"Global\" + ServiceName;

        /// <summary>
        /// The settings file's password; EncryptedConfig uses its UTF-16 bytes as key and IV, so it
        /// is 8 characters long.
        /// </summary>
        protected virtual string ConfigFileNamePassword => "Tz$ync08";

        public Urls Urls => _urls;
        public ConfigSettings ConfigSettings => _configSettings;
        public IRestClient RestClient => _restClient;
        public IHttpMessageHandlerProvider HttpMessageHandlerProvider => _httpMessageHandlerProvider;
        public AuthenticationHeaderValue AuthenticationHeaderValue { get; protected set; }
        public RestRequestSettings RequestSettings { get; set; }

        public ILogManager LogsManager { get; set; }
        public IOperationsNotify OperationsNotify { get; set; }
        public IFilesDao FilesDao { get; set; }
        public INotifyAPI NotifyAPI { get; set; }
        public ISyncReports ReportsAPI { get; set; }
        public IServiceControlAPI ServiceControlAPI { get; set; }
        public IMessageHandler MessageHandler { get; set; }

        public string HostName => NetUtils.HostName;
        public string Version => GetType().Assembly.GetName().Version.ToString();
        public System.Version ParsedVersion => System.Version.Parse(Version);
        public string ServerVersion { get; set; }
        public System.Version ParsedServerVersion => System.Version.TryParse(ServerVersion, out var v) ? v : null;

        public string DrIniFile => "dr_file_sync.ini";
        public string FileAgentExeName => "FileSyncAgent.exe";
        public string UIAppExeName => "DRFileSyncApp.exe";
        public string SyncAppExeName => "DRFileSyncApp.exe";
        public string UpdaterExeName => "CalsaTra.exe";
        public string DiagnosticsTool => "DiagTool.exe";
        public string RegPathApp => @"SOFTWARE\Talvezo";
        public string RegPathService => @"SOFTWARE\TalveZo Sync";
        public string RegPathSyncApp => @"SOFTWARE\Fabrikam Sync App";
        public string ServerUrlFromLocalMachine => _configSettings?.ServerUrl;
        public bool LogRestClientCalls => false;

        public string WorkingDir => AppStoragePath;
        public string ConfigFileName => "settings.dat";
        public string FolderSettings => Path.Combine(WorkingDir, "FolderSettings.xml");
        public string CommandsFile => Path.Combine(WorkingDir, "commands.json");
        public string LogPath => Path.Combine(AppStoragePath, "Logs");
        public string LogFileName => ApplicationName + ".log";
        public string ZippedLogPath => Path.Combine(AppStoragePath, "ZippedLogs");
        public string PayloadDir => Path.Combine(AppStoragePath, "Payloads");
        public string CacheDir => Path.Combine(AppStoragePath, "Cache");
        public string FunctionsCacheDir => Path.Combine(AppStoragePath, "FunctionsCache");
        public string VersionsDownloadPath => Path.Combine(AppStoragePath, "Versions");
        public string SavedAsFolderName => Path.Combine(AppStoragePath, "SavedAs");
        public string LocalDBDir => "DB";
        public string LocalSqlDatabasePath => Path.Combine(AppStoragePath, LocalDBDir);

        /// <summary>
        /// Opens the local files database and a new server log queue (a stopped sync manager
        /// drops the old one).
        /// </summary>
        public virtual bool Init(ConfigSettings configSettings)
        {
            _configSettings = configSettings;
            Directory.CreateDirectory(LogPath);

            FilesDao?.ShutDown();
            FilesDao = new FilesDao();
            FilesDao.Init(this);

            LogsManager?.End();
            LogsManager = new ServerLogsManager();
            LogsManager.Init(this);
            return true;
        }

        public bool Init()
        {
            return Init(null);
        }

        public virtual CookieCollection GetCookieCollection(ConfigSettings configSettings = null)
        {
            return new CookieCollection();
        }

        public void ClearCredentials()
        {
            if (_configSettings != null)
            {
                _configSettings.UserName = null;
                _configSettings.Password = null;
                _configSettings.SessionId = null;
                _configSettings.CsrfToken = null;
            }
        }

        /// <summary>
        /// Writes the settings as XML, encrypted, to WorkingDir\ConfigFileName, where Init reads
        /// them back.
        /// </summary>
        public bool CommitConfigFile(ConfigSettings model)
        {
            try
            {
                Directory.CreateDirectory(WorkingDir);
                return new EncryptedConfig().Write(Path.Combine(WorkingDir, ConfigFileName), ConfigFileNamePassword, model.SerializeToXml());
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("CommitConfigFile");
            }
            return false;
        }

        /// <summary>
        /// As the drivers resolve it: the bypass setting first, then the configured proxy, else
        /// the system proxy.
        /// </summary>
        public IWebProxy GetProxy()
        {
            var settings = _configSettings;
            var url = settings?.ProxyUrl.IsNullOrWhiteSpace() == false ? settings.ProxyUrl : null;
            if (settings != null && settings.BypassProxy)
            {
                return new WebProxy(url, true, settings.BypassAddressesArray);
            }
            if (settings != null && settings.UseProxy)
            {
                var credentials = settings.ProxyUserName.IsNullOrWhiteSpace()
                    ? null
                    : new NetworkCredential(settings.ProxyUserName, settings.ProxyPassword);
                return new WebProxy(url, true, null, credentials);
            }
            return WebRequest.GetSystemWebProxy();
        }

        public void ShutDown()
        {
            FilesDao?.ShutDown();
            LogsManager?.End();
        }

        /// <summary>
        /// The folder mappings between the server's form and the local one.
        /// </summary>
        public static void InitMappers()
        {
            Mapper.Reset();
            Mapper.Initialize(cfg =>
            {
                cfg.CreateMap<FolderSettings, ServerDirectory>()
                    .ForMember(d => d.path, o => o.MapFrom(s => s.FolderPath))
                    .ForMember(d => d.subfolders, o => o.MapFrom(s => s.FolderIncludeSub))
                    .ForMember(d => d.include, o => o.MapFrom(s => s.IncludeRegEx))
                    .ForMember(d => d.exclude, o => o.MapFrom(s => s.ExcludeRegEx));
                cfg.CreateMap<ServerDirectory, FolderSettings>()
                    .ForMember(d => d.FolderPath, o => o.MapFrom(s => s.path))
                    .ForMember(d => d.FolderIncludeSub, o => o.MapFrom(s => s.subfolders))
                    .ForMember(d => d.IncludeRegEx, o => o.MapFrom(s => s.include))
                    .ForMember(d => d.ExcludeRegEx, o => o.MapFrom(s => s.exclude));
            });
        }
    }
}
