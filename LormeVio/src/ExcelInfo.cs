using System;
using System.IO;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Interfaces;

namespace LormeVio
{
   /// <summary>
   /// The workbook an uploader sends. By default it is copied into the cache folder first (read
   /// with sharing, so a workbook open in Excel can still be sent) and the copy is uploaded and
   /// then removed; with CopyFileForUpload false the file is uploaded in place.
   /// </summary>
   public class ExcelInfo : IExcelPhysicalSupply
   {
      public IAppContext AppContext { get; set; }

      public bool CopyFileForUpload { get; set; } = true;

      public string OrigFileNameOnly { get; private set; }
      public string OrigFileFullPath { get; private set; }
      public string LocalDiskFullPathToForUpload { get; set; }
      public string MD5 { get; private set; }

      public bool Init(string fileFullPath, string fileNameOnly)
      {
         try
         {
            OrigFileFullPath = fileFullPath;
            OrigFileNameOnly = fileNameOnly;
            LocalDiskFullPathToForUpload = fileFullPath;
            if (CopyFileForUpload)
            {
               var copy = Path.Combine(AppContext.CacheDir, Guid.NewGuid().ToString("N") + Path.GetExtension(fileNameOnly));
               using (var source = FilesUtils.OpenReadOnlyStream(fileFullPath))
               using (var target = File.Create(copy))
               {
                  source.CopyTo(target);
               }
               LocalDiskFullPathToForUpload = copy;
            }
            MD5 = FilesUtils.CalculateMD5(LocalDiskFullPathToForUpload);
            return true;
         }
         catch (Exception ex)
         {
            ex.LogExceptionError("ExcelInfo.Init " + fileFullPath);
         }
         return false;
      }

      public bool PreSync()
      {
         return true;
      }

      /// <summary>
      /// Removes the cache copy, if one was made.
      /// </summary>
      public bool PostProcess()
      {
         if (CopyFileForUpload && LocalDiskFullPathToForUpload != null && LocalDiskFullPathToForUpload != OrigFileFullPath)
         {
            return LocalDiskFullPathToForUpload.SafeDeleteFile();
         }
         return true;
      }
   }
}
