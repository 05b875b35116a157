/*
 * Prepares a file sync by checking, in order, that the file's directory exists, that the file
 * exists and that the sync config has a FolderID, then initializing the Excel supply. The first
 * failed check stops the run: it writes a message to LastError, logs it and sets a matching
 * SyncResult. The upload URL comes from AppContext.Urls using the original file name.
 */
using System;
using System.IO;
using LormeVio.Providers;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Models;


namespace WELRAREX.Syncers
{
    public class FileSyncer : MidaLorBase
    {

        public override bool InitSync()
        {
            try
            {
                // Status is set to Init first, so it reflects the attempt even when a later check
                // fails.
                this.Status = SyncStatus.Init;

                // check dirs and files...
                if (!Directory.Exists(this.FileSyncRequest.DirectoryName))
                {
                    this.LastError = "Directory does not exists " + this.FileSyncRequest.DirectoryName + " on a disk for the file " + this.FileSyncRequest.FileNameOnly;
                    LogHelper.Error(this.LastError);
                    this.Result = SyncResult.SyncDirNotExist;
                    return false;
                }

                if (!File.Exists(this.FileSyncRequest.FilePath))
                {
                    this.LastError = "File does not exists " + this.FileSyncRequest.FilePath + " on a disk.";
                    LogHelper.Error(this.LastError);
                    this.Result = SyncResult.FileNotExist;
                    return false;
                }

                // A whitespace-only FolderID counts as missing, the same as null.
                if (string.IsNullOrWhiteSpace(this.FileSyncRequest.SyncFileConfig.FolderID))
                {
                    this.LastError = "FolderID for " + this.FileSyncRequest.FilePath + " is NULL.";
                    LogHelper.Error(this.LastError);
                    this.Result = SyncResult.FileIdNotExist;
                    return false;
                }
                    

                // init Excel
                if (!this.ExcelPhysicalSupply.Init(this.FileSyncRequest.FilePath, this.FileSyncRequest.FileNameOnly))
                {
                    this.LastError = "Error processing " + this.FileSyncRequest.FilePath + " Fail.";
                    LogHelper.Error(this.LastError);
                    this.Result = SyncResult.InitFail;
                    return false;
                }

                return true;                

            }
            catch (Exception ex)
            {
                // An unexpected exception is logged and the method returns false without setting
                // Result or LastError.
                ex.LogExceptionError("InitSync");
            }

            return false; 

        }

        public override string UrlForUpload => this.AppContext.Urls.UploadFileToDocument(this.ExcelPhysicalSupply.OrigFileNameOnly);


    }
}
