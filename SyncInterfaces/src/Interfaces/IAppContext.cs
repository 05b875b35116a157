/*
 * Declares one context that gathers many things: the server Urls builder, ConfigSettings, file,
 * folder, executable, registry and service names, HTTP and REST plumbing, and machine and host
 * identity. It also holds client and server versions and handles to notify, report,
 * service-control and message APIs. Methods taking ConfigSettings set up the context or refresh
 * its credentials and cookies. Other methods commit the config file, return a proxy, clear
 * credentials or shut down.
 */
using Talvezo.DotNet.Utils.Interface;
using Talvezo.DotNet.Utils.RestSharp;
using RestSharp;
using SyncInterfaces.Models;
using System.Net;
using System.Net.Http.Headers;

namespace SyncInterfaces.Interfaces
{
    public interface IAppContext
    {
        /// <summary>
        /// Qualified as Models.Urls because, inside SyncInterfaces.Interfaces, a bare Urls would
        /// bind to the SyncInterfaces.Urls namespace before any using directive is consulted.
        /// </summary>
        Models.Urls Urls { get; }
        ConfigSettings ConfigSettings { get; }
        /// <summary>
        /// Settable members can be reassigned through this interface after construction, while all
        /// others are read-only. They are the logs manager, OperationsNotify, RequestSettings,
        /// FilesDao, the API handles, the message handler and ServerVersion.
        /// </summary>
        ILogManager LogsManager { get; set; }
        IOperationsNotify OperationsNotify { get; set; }
        string CommandsFile { get; }
        string ApplicationName { get; }
        string LogPath { get; }

        string SyncAppDotNetConfig { get; }
        string LogFileName { get; }
        string FileAgentExeName { get; }
        string UIAppExeName { get; }
        string SyncAppExeName { get; }
        string UpdaterExeName { get; }
        string RegPathApp { get; }
        string RegPathService { get; }
        string RegPathSyncApp { get; }
        string AppStoragePath { get; }
        string LocalDBFileName { get; }
        string LocalDBDir { get; }
        string ZippedLogPath { get; }
        string VersionsDownloadPath { get; }
        string ConfigFileName { get; }
        string WorkingDir { get; }
        string FolderSettings { get; }
        string ServiceName { get; }
        string ServiceExeName { get; }

        RestRequestSettings RequestSettings { get; set; }
        string DiagnosticsTool { get; }
        string ServerUrlFromLocalMachine { get; }
        bool LogRestClientCalls { get; }
        IRestClient RestClient { get; }
        IFilesDao FilesDao { get; set; }
        AuthenticationHeaderValue AuthenticationHeaderValue { get; }
        INotifyAPI NotifyAPI { get; set; }
        ISyncReports ReportsAPI { get; set; }
        IServiceControlAPI ServiceControlAPI { get; set; }
        IMessageHandler MessageHandler { get; set; }

        string MachineKey { get; }
        string MachineKeyOld { get; }
        string HostName { get; }
        string DrIniFile { get; }
        string CacheDir { get;}
        string PipeName { get; }
        string LocalSqlDatabasePath { get; }
        string Version { get; }
        System.Version ParsedVersion { get; }

        string ServerVersion { get; set; }

        System.Version ParsedServerVersion { get; }


        string AppLockMutex { get; }

        string DeviceType { get; }
        string SavedAsFolderName { get; }

        string PayloadDir { get; }

        string FunctionsCacheDir { get; }


        bool Init(ConfigSettings configSettings);
        void UpdateHttpAuth(ConfigSettings configSettings);
        CookieCollection GetCookieCollection(ConfigSettings configSettings = null);
        void ClearCredentials();

        bool CommitConfigFile(ConfigSettings model);
        System.Net.IWebProxy GetProxy();
        IHttpMessageHandlerProvider HttpMessageHandlerProvider { get; }
        void ShutDown();
    }   
}
