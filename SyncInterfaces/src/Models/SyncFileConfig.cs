/*
 * Keeps a hidden JSON ini file in each synced directory that ties the folder to a FolderID and
 * records its inode, device id, creation time and parent inode. Reading goes through
 * TryInitConfigFile, which first fills missing identity fields from disk. If the stored inode then
 * differs from the directory's, it treats the ini as copied with the folder and gives it a new
 * FolderID. Writing goes through WriteIniFromSyncLocation. It keeps an existing ini whose FolderID
 * matches the server uuid, and otherwise builds one from the server location or a new GUID. Every
 * save puts the directory's last-write time back.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils.IO;
using Microsoft.Extensions.Logging;

namespace SyncInterfaces.Models
{
    [DataContract]
    public class SyncFileConfig
    {
        /// <summary>
        /// Shared by all instances and combined into every ini path, so it must be assigned before
        /// any read or write; Path.Combine throws on a null part.
        /// </summary>
        public static string INI_FILE_NAME { get; set; }

        [DataMember]
        public string FolderID { get; set; }

        [DataMember]
        public string Directory { get; set; }

        [DataMember]
        public long DirCreatedAt { get; set; }

        [DataMember]
        public string INode { get; set; }

        [DataMember]
        public string Drive { get; set; }

        [DataMember]
        public bool AutoSync { get; set; }

        [DataMember]
        public string ParentINode { get; set; }

        private string ToJSONString()
        {
            return JsonUtils.Serialize(this, true);
        }

        /// <summary>
        /// Fills INode, Drive and DirCreatedAt from the disk info of the Directory property, not
        /// from a passed path. It returns false and changes nothing if that info cannot be read. A
        /// failed parent lookup still returns true and leaves ParentINode as it was.
        /// </summary>
        public bool InitDriveParameters()
        {
            if (WinDirectoryUtils.GetDirectoryExtraInfo(Directory, out WinDirectoryUtils.DirectoryExtraInfo info))
            {
                INode = info.INode.ToString();
                Drive = info.DeviceId.ToString();
                DirCreatedAt = info.DirCreateTimeUtcMs;
                string parentDir = DirectoryUtils.GetParentDir(Directory);
                if (!string.IsNullOrWhiteSpace(parentDir))
                {
                    if (WinDirectoryUtils.GetDirectoryInode(parentDir, out var parentInfo))
                    {
                        ParentINode = parentInfo.INode.ToString();
                    }
                }
                return true;
            }
            return false;
        }

        public bool SaveToFile(string dir, string file)
        {
            var iniFilePath = Path.Combine(dir, file);

            // The directory's last-write time is captured before the file is touched, so that the
            // restore at the end can undo the change the save makes.
            var createTime = System.IO.Directory.GetLastWriteTimeUtc(dir);
            // ReadOnly and Hidden are cleared so the existing file can be overwritten; only Hidden
            // is set again, and only after a successful save.
            FilesUtils.SafeRemoveFileAttributes(iniFilePath, FileAttributes.ReadOnly | FileAttributes.Hidden);

            bool res = FilesUtils.SaveAllTextToFile(iniFilePath, ToJSONString(), false);
            if (res)
                FilesUtils.SafeSetFileAttributes(iniFilePath, FileAttributes.Hidden);

            // Saving to file may change the update time, need to restore original time, it is used in
            // ini file checking logic
            // This must be at the end of the file, because the ReadOnly file attribute, can cause error on saving
            WinDirectoryUtils.SetDirectoryLastWriteUtc(dir, createTime);
            return res;
        }

        /// <summary>
        /// Acts only when INode, Drive or ParentINode is blank or DirCreatedAt is 0. It then
        /// re-reads all four from disk, overwrites any that differ and saves the file. It returns
        /// true whenever a difference was found, even if that save failed. Example: a stored INode
        /// of "" against a disk inode of 12345 differs, so INode becomes "12345" and the method
        /// returns true.
        /// </summary>
        private bool UpgradeIniIfNeeded(string dir)
        {
            var needForUpgrade = false;
            if (string.IsNullOrWhiteSpace(INode) || string.IsNullOrWhiteSpace(Drive) || DirCreatedAt == 0 || string.IsNullOrWhiteSpace(ParentINode))
            {
                // Without the directory's own info there is nothing to compare against, so the
                // method returns false and writes nothing.
                if (!WinDirectoryUtils.GetDirectoryExtraInfo(dir, out var tInfo))
                {
                    LogHelper.Error("UpgradeIniIfNeeded->Failed to get GetDirectoryExtraInfo for " + dir);
                    return needForUpgrade;
                }

                // A failed lookup or exception for the parent is only logged; the directory's own
                // fields are still compared below.
                try
                {
                    string parentDir = DirectoryUtils.GetParentDir(dir);
                    if (WinDirectoryUtils.GetDirectoryExtraInfo(parentDir, out var info))
                    {
                        if (info.INode.ToString() != ParentINode)
                        {
                            ParentINode = info.INode.ToString();
                            needForUpgrade = true;
                        }
                    }
                    else
                    {
                        LogHelper.Error("UpgradeIniIfNeeded->Failed to get GetDirectoryExtraInfo for parent " + parentDir);
                    }
                }
                catch (Exception e)
                {
                    e.LogExceptionError("UpgradeIniIfNeeded->Exception in get GetDirectoryExtraInfo for parent");
                }

                if (tInfo.INode.ToString() != INode)
                {
                    LogHelper.Info($"UpgradeIniIfNeeded->INode different curr={tInfo.INode} old={INode}");
                    INode = tInfo.INode.ToString();
                    needForUpgrade = true;
                }

                if (tInfo.DeviceId.ToString() != Drive)
                {
                    LogHelper.Info($"UpgradeIniIfNeeded->Drive different curr={tInfo.DeviceId} old={Drive}");
                    Drive = tInfo.DeviceId.ToString();
                    needForUpgrade = true;
                }

                if (tInfo.DirCreateTimeUtcMs != DirCreatedAt)
                {
                    LogHelper.Info($"UpgradeIniIfNeeded->DirCreatedAt different curr={tInfo.DirCreateTimeUtcMs} old={DirCreatedAt}");
                    DirCreatedAt = tInfo.DirCreateTimeUtcMs;
                    needForUpgrade = true;
                }

                // UPGRADE!!!!!!
                if (needForUpgrade)
                {
                    LogHelper.Info($"Ini upgrade {dir}. Inode={INode}, Drive={Drive}, CreateTime={DirCreatedAt}");
                    if (!SaveToFile(dir, INI_FILE_NAME))
                        LogHelper.Error($"Ini upgrade fail {dir}. Inode={INode}, Drive={Drive}, CreateTime={DirCreatedAt}");
                }
            }

            return needForUpgrade;
        }

        /// <summary>
        /// Returns null when dir holds no ini file; otherwise it deserializes the file's whole text
        /// with no identity checks.
        /// </summary>
        public static SyncFileConfig GetConfig(string dir)
        {
            var iniFilePath = Path.Combine(dir, INI_FILE_NAME);
            if (!File.Exists(iniFilePath))
                return null;
            return JsonUtils.Deserialize<SyncFileConfig>(FilesUtils.GetAllFileText(iniFilePath));
        }

        /// <summary>
        /// Loads the ini for dir and lets UpgradeIniIfNeeded fill stale fields. It then compares
        /// the stored inode with the directory's current one using CmpNoCase. On a mismatch the
        /// config gets a new FolderID plus the current path, inode, device and creation time, and
        /// is saved. It returns null when there is no ini or any exception occurs. A failed disk
        /// lookup or save is only logged, and the loaded config is still returned.
        /// </summary>
        public static SyncFileConfig TryInitConfigFile(string dir)
        {
            try
            {
                // Obtaining config
                var config = GetConfig(dir);
                if (config != null)
                {
                    if (config.UpgradeIniIfNeeded(dir))
                    {
                        LogHelper.Info("Ini format updated " + dir);
                        // Re-read so the returned object matches what the upgrade wrote to disk.
                        config = GetConfig(dir);
                    }

                    if (WinDirectoryUtils.GetDirectoryExtraInfo(dir, out var info))
                    {
                        if (!config.INode.CmpNoCase(info.INode.ToString()))
                        {
                            LogHelper.Info("Need to re-generate properties -> init file must have been copied. " + dir);
                            config.FolderID = Guid.NewGuid().ToString();
                            config.Directory = dir;
                            config.INode = info.INode.ToString();
                            config.Drive = info.DeviceId.ToString();
                            config.DirCreatedAt = info.DirCreateTimeUtcMs;

                            if (!config.SaveToFile(dir, INI_FILE_NAME))
                                LogHelper.Error("Failed re-writing ini file with new properties (copy folder) " + dir);
                        }
                        else
                        {
                            LogHelper.Debug(dir + " no need for update the ini");
                        }
                    }
                    else
                    {
                        LogHelper.Error("TryInitConfigFile -> Failed to GetDirectoryExtraInfo " + dir);
                    }
                }

                return config;
            }
            catch (Exception e)
            {
                e.LogExceptionError("TryInitConfigFile");
            }
            return null;
        }

        /// <summary>
        /// Same result as TryInitConfigFile, wrapped by SyncLocation.Create; null when no config
        /// was obtained.
        /// </summary>
        public static SyncLocation TryInitConfigFileAsLocation(string dir)
        {
            var config = TryInitConfigFile(dir);
            if (config != null)
                return SyncLocation.Create(config);

            return null;
        }

        // Run ini logic, with SyncLocation from Server
        public static SyncFileConfig WriteIniFromSyncLocation(string dir, bool autoSync, SyncLocation currentSyncLocation)
        {
            try
            {
                SyncFileConfig syncFileConfig = null;

                if (currentSyncLocation != null)
                {
                    LogHelper.Debug("WriteIniFromSyncLocation: Found server guid at " + dir + " uuid=" + currentSyncLocation.location);
                }

                if (CheckIfNeedToRewriteIni(Path.Combine(dir, INI_FILE_NAME), currentSyncLocation, out syncFileConfig))
                {
                    string logUuidMessage = "";

                    if (currentSyncLocation != null)
                    {
                        syncFileConfig = Create(currentSyncLocation);
                        LogHelper.Info("Need to write ini but folder " + dir + " exist on server. Using server guid " + logUuidMessage);
                    }
                    else
                    {
                        LogHelper.Info($"Need to write NEW ini {dir}, autoSync={autoSync}");
                        syncFileConfig = Create(dir, autoSync);
                    }

                    // Reads the Directory property, which for a server-built config is the
                    // server's path rather than dir. Its result is ignored, so if the read fails,
                    // the server values, or the empty fields of a new config, are saved as they
                    // are.
                    syncFileConfig.InitDriveParameters();
                    LogHelper.Debug("The ini file is not found, but folder " + dir + " exist on server. Using server guid " + logUuidMessage);

                    if (!syncFileConfig.SaveToFile(dir, INI_FILE_NAME))
                        LogHelper.Error("WriteIniFile fail when updating ini " + dir);
                }

                return syncFileConfig;
            }
            catch (Exception exc)
            {
                exc.LogExceptionError("Error writing directory config file " + dir);
            }
            return null;
        }

        /// <summary>
        /// Wraps WriteIniFromSyncLocation into a SyncLocation; null when no config came back or an
        /// exception was thrown.
        /// </summary>
        public static SyncLocation WriteConfigFileForSyncLocationOrCreateNew(string dir, bool autoSync, SyncLocation currSyncLocation)
        {
            try
            {
                var config = WriteIniFromSyncLocation(dir, autoSync, currSyncLocation);
                return config != null ? SyncLocation.Create(config) : null;
            }
            catch (Exception e)
            {
                e.LogExceptionError("WriteConfigFile");
            }

            return null;
        }

        // Returns true if an update should occur
        private static bool CheckIfNeedToRewriteIni(string iniFullPath, SyncLocation currentSyncLocation, out SyncFileConfig syncFileConfig)
        {
            syncFileConfig = null;
            if (!File.Exists(iniFullPath))
                return true;

            bool rewrite = true;
            SyncFileConfig currentConfig = null;

            // Each attempt returns true once the file parsed, or false after a logged exception so
            // the retry helper can try again; the retry callback only logs and returns true.
            Retry.DoWithRetry(() =>
                {
                    try
                    {
                        currentConfig = JsonUtils.Deserialize<SyncFileConfig>(FilesUtils.GetAllFileText(iniFullPath));

                        if (currentSyncLocation == null || currentConfig.FolderID.CmpNoCase(currentSyncLocation.uuid))
                        {
                            rewrite = false;
                        }

                        LogHelper.Debug($"WriteDirectoryConfigFile: Need to rewrite={rewrite}. Params: {currentConfig.Directory} {currentConfig.FolderID} {(currentSyncLocation != null ? currentSyncLocation.location : string.Empty)}");
                        return true;
                    }
                    catch (Exception e)
                    {
                        e.LogExceptionWarn("Error in getting " + iniFullPath);
                    }

                    return false;
                }, DateUtils.Seconds2, 5,
                (idx) =>
                {
                    LogHelper.Info($"CheckIfNeedToRewriteIni: Retry {idx} {iniFullPath}");
                    return true;
                });

            // Handed out even when rewrite is true because of a FolderID mismatch; the caller then
            // replaces it with a freshly built config.
            syncFileConfig = currentConfig;
            return rewrite;
        }

        /// <summary>
        /// A brand-new local folder gets its identity only from a fresh GUID; its disk fields are
        /// left for InitDriveParameters.
        /// </summary>
        private static SyncFileConfig Create(string path, bool autoSync) => new SyncFileConfig()
        {
            Directory = path,
            AutoSync = autoSync,
            FolderID = Guid.NewGuid().ToString()
        };

        /// <summary>
        /// Takes the server's recorded identity, including its inode, device, parent inode and
        /// creation time.
        /// </summary>
        private static SyncFileConfig Create(SyncLocation syncLocation) => new SyncFileConfig()
        {
            FolderID = syncLocation.uuid,
            Directory = syncLocation.path,
            AutoSync = syncLocation.auto_sync,
            INode = syncLocation.inode,
            Drive = syncLocation.device,
            ParentINode = syncLocation.parent_inode,
            DirCreatedAt = syncLocation.dir_created_timestamp
        };
    }
}
