using System;

namespace Talvezo.SyncToAll.Drivers.Files
{
    /// <summary>
    /// A profile.json the driver refuses, with a message that says what is wrong.
    /// </summary>
    public sealed class FilesProfileException : Exception
    {
        public FilesProfileException(string message) : base(message)
        {
        }
    }
}
