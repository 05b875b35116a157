namespace SyncInterfaces.Interfaces {

    /// <summary>
    /// Local store of file records used to skip files whose state has not changed since the last
    /// sync.
    /// </summary>
    public interface IFilesDao {

        /// <summary>
        /// Must run before any other member; the app context supplies the store settings.
        /// </summary>
        bool Init(IAppContext sc);

        /// <summary>
        /// Dose not throw!
        /// </summary>
        void ShutDown();

        /// <summary>
        /// Returns null if not found.
        /// </summary>
        IDBFile GetFileByKey(string key);

        /// <summary>
        /// Cleans the database of all records added.
        /// </summary>
        void DeleteAll();

        /// <summary>
        /// Adds or updates file to db.
        /// Returns whether the commit was successfull.
        /// </summary>
        bool AddOrUpdate(IDBFile file);

        /// <summary>
        /// Removes a single record by its full path.
        /// </summary>
        bool Delete(string fullPath);

        /// <summary>
        /// Removes every record under the given directory.
        /// </summary>
        bool DeleteByDirectory(string dir);

        /// <summary>
        /// Removes a record matched by both file and folder id, so the same file under another
        /// folder is kept.
        /// </summary>
        bool DeleteByLocationAndFile(string file, string folderId);

        /// <summary>
        /// Resets stored query state across the whole store.
        /// </summary>
        bool ResetAllQueryDB();
    }
}
