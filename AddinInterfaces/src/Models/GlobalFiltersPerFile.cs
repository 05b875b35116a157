/*
 * Keeps one FilterValuesList per file key in a thread-safe dictionary, creating a list the first
 * time a file is asked for.
 */
using AddinInterfaces.Models.Filters;
using System.Collections.Concurrent;

namespace AddinInterfaces.Models
{
    public class GlobalFiltersPerFile : ConcurrentDictionary<string ,FilterValuesList>
    {
        /// <summary>
        /// Empties the file's list but keeps its key, so a later GetForFile returns that same
        /// emptied list; an unknown file is ignored.
        /// </summary>
        public void ClearForFile(string file)
        {
            if (ContainsKey(file))
            {
                this[file].Clear();
            }
        }
        /// <summary>
        /// Never returns null: a missing file first gets a new empty list stored under its key.
        /// </summary>
        public FilterValuesList GetForFile(string file)
        {
            EnsureExistForFile(file);
            return this[file];
        }
        private void EnsureExistForFile(string file)
        {
            if (!ContainsKey(file))
            {
                this[file] = new FilterValuesList();
            }
        }
    }
}
