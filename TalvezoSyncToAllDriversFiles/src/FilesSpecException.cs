using System;

namespace Talvezo.SyncToAll.Drivers.Files
{
    /// <summary>
    /// A script's parameters that the driver refuses, with a message that says what is wrong.
    /// </summary>
    public sealed class FilesSpecException : Exception
    {
        /// <summary>
        /// Only the message is kept; the text never includes a parameter's value.
        /// </summary>
        public FilesSpecException(string message) : base(message)
        {
        }
    }
}
