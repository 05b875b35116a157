/*
 * Pairs a file-system style change event with the integration and sync object it concerns, and
 * gathers integrations into a thread-safe bag.
 */
using Newtonsoft.Json;
using SyncInterfaces.Models;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace SyncToAllServiceCommon.Models
{
    public class DataChangeArgs : FileSystemEventArgs
    {
        public FileboxIntegration FileboxIntegration { get; set; }
        public CustomSyncObject CustomSyncObject { get; set; }

        /// <summary>
        /// The base constructor joins directory and name into FullPath; both extra properties stay
        /// null until the caller sets them.
        /// </summary>
        public DataChangeArgs(WatcherChangeTypes changeType, string directory, string name)
            : base(changeType, directory, name)
        {
        }
    }

    [DataContract]
    public class FileboxIntegrations : ConcurrentBag<FileboxIntegration>
    {
        public FileboxIntegrations()
        {
        }

        public FileboxIntegrations(IEnumerable<FileboxIntegration> integs)
        {
            foreach (var i in integs)
            {
                Add(i);
            }
        }
    }
}
