using SyncInterfaces.Models;
using System.Collections.Generic;

namespace SyncInterfaces.Interfaces {

    /// <summary>
    /// Reports in UI should be in js of course !!
    /// In JS we can easly create a pipe server to listen for those messages too!
    /// </summary>
    public interface ISyncReports {

        /// <summary>
        /// One entry per synced file; settable so the whole list can be replaced.
        /// </summary>
        List<FileReport> SyncedFilesReport { get; set; }
    }
}
