using SyncInterfaces.Models;

namespace SyncInterfaces.Interfaces {

    /// <summary>
    /// Entry points the service controller calls to start, reconfigure and close the sync app.
    /// </summary>
    public interface IServiceControlAPI {

        /// <summary>
        /// Just after service config file created or updated.
        /// NotifyServerAPI.Login() with backoff loop until user logging properly.
        /// </summary>
        bool DoStart(ConfigSettings configSettings);

        /// <summary>
        /// Update the configuration from between runs config change cycle
        /// Notify Storage Service on server for new settings and folders changed
        /// </summary>
        bool UpdateConfig(ConfigSettings configSettings);

        /// <summary>
        /// Final call from service control, but might not be since the user can stop service manually any time (need to handle service crash as well)
        /// </summary>
        void CloseApp();
    }
}
