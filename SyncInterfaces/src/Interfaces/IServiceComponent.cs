namespace SyncInterfaces.Interfaces {

    /// <summary>
    /// Lifecycle for service parts: Init, then Start, then Stop.
    /// </summary>
    public interface IServiceComponent {

        /// <summary>
        /// Load or init any configuration data
        /// </summary>
        bool Init();

        /// <summary>
        /// Start or perform a service run.. lets see if we actually will use it
        /// </summary>
        bool Start();

        /// <summary>
        /// Stop or cancel any async operations
        /// </summary>
        bool Stop();
    }
}
