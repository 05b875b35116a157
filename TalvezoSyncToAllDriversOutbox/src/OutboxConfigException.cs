using System;

namespace Talvezo.SyncToAll.Drivers.Outbox
{
    // Thrown when the data source's outbox_sas is missing or not a valid container SAS; the message names
    // the data source.
    public sealed class OutboxConfigException : Exception
    {
        /// <summary>
        /// A config error that is not retried; the message begins with the data source name.
        /// </summary>
        public OutboxConfigException(string message) : base(message) { }
    }
}
