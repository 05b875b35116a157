/*
 * Holds one server command together with the handler that runs it and the outcome of its last
 * attempt.
 */
using SyncInterfaces.Interfaces;

namespace SyncInterfaces.Models
{
    public class CommandToRun
    {
        public int LastAttempt { get; set; }
        public bool LastSuccess { get; set; }
        public CommandData ServerCommand { get; set; }
        public IUpdateCommand RunCommand { get; set; }
    }
}
