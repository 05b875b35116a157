/*
 * Adapts an SQLWatcher to IFileboxSink: each table written is passed to the watcher together with
 * the CustomSyncObject fixed at construction.
 */
namespace Talvezo.SyncToAll.Drivers
{
    using System.Data;
    using SQLSyncBL;
    using SyncInterfaces.Models;

    /// <summary>Server-side sink: feeds every table into the servers' own filebox.</summary>
    public sealed class FileboxSink : IFileboxSink
    {
        private readonly SQLWatcher _watcher;
        private readonly SyncInterfaces.Models.CustomSyncObject _customSyncObject;

        public FileboxSink(SQLWatcher watcher, SyncInterfaces.Models.CustomSyncObject customSyncObject)
        {
            _watcher = watcher;
            _customSyncObject = customSyncObject;
        }

        public void WriteTable(DataTable table)
        {
            _watcher.WriteTable(table, _customSyncObject);
        }
    }
}
