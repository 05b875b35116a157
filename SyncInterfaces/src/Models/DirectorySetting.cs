/*
 * Data-contract description of a local directory, built from FolderSettings by Create. Create
 * copies the path, filters and auto-sync flag, records the known path forms as aliases, then adds
 * the directory's node and device ids when the file system reports them.
 */
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils;
using Talvezo.DotNet.WinUtils.IO;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyncInterfaces.Models
{
    [DataContract]
    public class DirectorySetting
    {
        [DataMember]
        public string path { get; set; }

        [DataMember]
        public List<ServerDirectory> aliases { get; set; }

        [DataMember]
        public string nodeId { get; set; }

        [DataMember]
        public string devId { get; set; }

        [DataMember]
        public string exclude { get; set; }

        [DataMember]
        public string include { get; set; }

        [DataMember]
        public long createTimestampUtcMs { get; set; }

        [DataMember]
        public bool autoSync { get; set; }
        /// <summary>
        /// The folder path itself is always the first alias; the creation timestamp is read from
        /// the directory on disk through DateUtils and cast to long.
        /// </summary>
        public static DirectorySetting Create(FolderSettings folder)
        {
            var dirSetting = new DirectorySetting()
            {
                aliases = new List<ServerDirectory>() { new ServerDirectory() { path = folder.FolderPath } },
                autoSync = folder.AutoSync,
                include = folder.IncludeRegEx.GetValueOrEmpty(),
                exclude = folder.ExcludeRegEx.GetValueOrEmpty(),
                path = folder.FolderPath,
                createTimestampUtcMs = (long)(DateUtils.UnixTimestampMilliseconds(DirectoryUtils.GetDirectoryCreateTimeUtc(folder.FolderPath)) * 1000d)
            };

            // A failure to resolve the universal name is logged as a warning and does not stop
            // creation; the setting then keeps only the original path as its alias.
            try
            {
                // Network path doesn't need 'universal' name.
                if (!folder.FolderPath.StartsWith(@"\\"))
                {
                    // For a mapped-drive path this adds a second alias holding the resolved name,
                    // so the aliases list then holds two paths, while a UNC path keeps one.
                    var universalName = WinNetUtils.GetUniversalName(folder.FolderPath);
                    LogHelper.Info($"GetUniversalName: {universalName} => {folder.FolderPath}");
                    dirSetting.aliases.Add(new ServerDirectory() { path = universalName });
                }
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionWarn(ex, $"Can not resolve GetUniversalName for: {folder.FolderPath}");
            }

            // When the extra info is unavailable, nodeId and devId stay null and only a warning is
            // logged.
            if (WinDirectoryUtils.GetDirectoryExtraInfo(folder.FolderPath, out var versionInfo))
            {
                dirSetting.nodeId = versionInfo.INode.ToString();
                dirSetting.devId = versionInfo.DeviceId.ToString();
            }
            else
            {
                LogHelper.Warn("Can not GetDirectoryExtraInfo for: " + folder.FolderPath);
            }

            return dirSetting;
        }
    }
}
