/*
 * Supplies this service's fixed names: service, application, local database file, config and
 * executable files, pipe and registry path.
 */
using VelnoFen;
using SyncInterfaces.Models;


namespace SyncToAllServiceCommon
{
    public class SyncToAllServiceContext : ServiceContext
    {

        public override string ServiceName => "MidaLorToAllService";
        public override string ApplicationName => "TalveZo Sync All Service";
        public override string LocalDBFileName => $"SyncToAllService.sqlite";
        public override string SyncAppDotNetConfig => $"MidaLorToAll.exe.config";
        public override string ServiceExeName => $"MidaLorToAll.exe";
        public override string PipeName => "drspsyncpipeC027DA432";
        /// <summary>
        /// This service's own install key (InstallDir), not the file sync service's.
        /// </summary>
        public override string RegPath => @"HKEY_LOCAL_MACHINE\SOFTWARE\" + ApplicationName;
    }
}
