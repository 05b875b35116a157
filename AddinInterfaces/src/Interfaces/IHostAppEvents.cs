using AddinInterfaces.Interfaces;

namespace AddinInterfaces.Interfaces
{
    /// <summary>
    /// Interface for host applications that generate events inside the AddIn
    /// e.g. <see cref="IMenuManager"/> for user interaction with the ribbon or <see cref="IGlobalEventsPublisher"/> for overall changes in the host application.
    /// </summary>
    public interface IHostAppEvents
    {
        /// <summary>
        /// Attaches to host events; End detaches from them.
        /// </summary>
        void Init();
        void End(); // Note: Addins do not unload and unload won't happen for this reason.
        /// <summary>
        /// Switch for turning event handling on or off.
        /// </summary>
        bool EnableEvents { get; set; }
    }
}
