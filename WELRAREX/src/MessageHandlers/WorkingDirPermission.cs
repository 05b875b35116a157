/*
 * Reports whether AppContext.WorkingDir and each of its immediate subdirectories can be written
 * to. The reply is a JSON list of FolderSettings in which LastError holds the reason for each
 * failure. The working directory is the first entry, its subdirectories are checked only when it
 * is writable, and the reply is sent whether or not any check fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Json;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils.IO;

namespace WELRAREX.MessageHandlers
{
    public class WorkingDirPermission: MessageHandlerBase
    {
        public override NotifyMessageType NotifyMessageType => NotifyMessageType.WorkingDirPermission;
        public override NotifyMessageType NotifyMessageTypeReply => NotifyMessageType.WorkingDirPermissionReply;


        public override bool DoHandle(string data, string Id, int pipeId)
        {
            LogHelper.Info("WorkingDirPermission");
            var permissionList = new List<FolderSettings>();
            LogHelper.Info("Test WorkingDirPermission " + AppContext.WorkingDir);
            var settings = new FolderSettings
            {
                FolderPath = AppContext.WorkingDir
            };
            permissionList.Add(settings);
            try
            {
                var res = WinDirectoryUtils.IsDirectoryWritable(AppContext.WorkingDir);
                if (!res.Success)
                {
                    settings.LastError = res.Data;
                }
                else
                {
                    // Directory.GetDirectories lists only direct children, so deeper folders are
                    // not checked.
                    var subDirs = Directory.GetDirectories(AppContext.WorkingDir);
                    foreach (var subDir in subDirs)
                    {
                        var subDirSettings = new FolderSettings
                        {
                            FolderPath = subDir
                        };
                        // The entry is listed before its check, so a subdirectory whose check
                        // throws still appears, with the logged error text in LastError.
                        permissionList.Add(subDirSettings);
                        try
                        {
                            LogHelper.Info("Test Sub WorkingDirPermission " + subDir);
                            var resSubDir = WinDirectoryUtils.IsDirectoryWritable(subDir);
                            if (!resSubDir.Success)
                            {
                                subDirSettings.LastError = resSubDir.Data;
                            }
                        }
                        catch (Exception ex)
                        {
                            subDirSettings.LastError =
                                ExceptionUtils.LogExceptionError(ex, "Sub-directory failed " + subDir);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If listing the subdirectories throws, the entries gathered so far are still
                // sent, and the error is recorded on the working directory's entry.
                settings.LastError = ExceptionUtils.LogExceptionError(ex, "Check directory permission");
            }
            ReplyGeneric(
                JsonUtils.Serialize(permissionList),
                NotifyMessageTypeReply, Id, true, pipeId);
            return true;
        }
    }
}
