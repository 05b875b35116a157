/*
 * Contract for preparing a local spreadsheet for upload. Its stage methods are Init with a path
 * and name, PreSync and PostProcess. It also exposes the original name and path, the upload path
 * and an MD5 value.
 */
using SyncInterfaces.Models;

namespace SyncInterfaces.Interfaces
{
    public interface IExcelPhysicalSupply
    {
        IAppContext AppContext { get; set; }
        /// <summary>
        /// File name for its origin Folder Id
        /// </summary>
        string OrigFileNameOnly { get; }
        string OrigFileFullPath { get; }

        string LocalDiskFullPathToForUpload { get; set; }

        string MD5 { get; }
        bool Init(string fileFullPath, string fileNameOnly);
        bool PreSync();

        bool PostProcess();

    }
}
