/*
 * Decides whether a sync request may go ahead. A file passes if the watcher accepts its path, if
 * its own config has AutoSync set, or if its folder root settings have AutoSync. In that last case
 * the file config is switched to AutoSync and saved back to the folder's INI file.
 */
using System;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils.Extensions;
using WELRAREX;

namespace VelnoFen
{
    public class SyncManagerService : SyncManagerBase
    {
        protected override bool PreSyncValidations(SyncItemRequest r)
        {
            var valid = FileWatcherProvider.IsValidFileForSync(r.FilePath);

            if (!valid)
            {
                //try to restore autosync
                valid = r.SyncFileConfig.AutoSync;

                if (!valid)
                {
                    var folder = FileWatcherProvider.GetFolderRootSettings(r.DirectoryName);

                    if (folder != null)
                    {
                        valid = folder.AutoSync;
                        // The folder setting wins over the file's INI file, so the file config is
                        // repaired here to match it.
                        if (valid)
                        {
                            //files moved or copied and there is no autosync = true in ini
                            r.SyncFileConfig.AutoSync = true;
                            LogHelper.Warn("Folder " + r.DirectoryName + " -> inconsistent ini file for autosync.");
                            // Save failures are only logged; the request stays valid either way.
                            try
                            {
                                if (!r.SyncFileConfig.SaveToFile(r.DirectoryName, SyncFileConfig.INI_FILE_NAME))
                                {
                                    LogHelper.Error("Error saving folder " + r.DirectoryName);
                                }
                            }
                            catch (Exception e)
                            {
                                ExceptionUtils.LogExceptionError(e, "Exception saving folder " + r.DirectoryName, null, true);
                            }
                        }
                    }
                }

                
            }
            return valid;
        }
    }
}
