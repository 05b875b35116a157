using Talvezo.DotNet.Utils;
using SyncInterfaces.Models;

namespace SyncInterfaces.Interfaces {

    /// <summary>
    /// Self-update command run with JSON arguments and bounded by a timeout.
    /// </summary>
    public interface IUpdateCommand {

        /// <summary>
        /// Provides the application context for the command run.
        /// </summary>
        IAppContext AppContext { get; set; }

        /// <summary>
        ///  Args optionally contain {"exepath" : "path/to/exe", "arguments" :"--uninstallonly", "timeout":"30000"}
        /// </summary>
        /// <param name="args">{exepath:  path to exe file or "registry", "timeout":30000}</param>
        MultiParamResult Start(string args);

        /// <summary>
        /// Registry location used when the exe path argument is "registry".
        /// </summary>
        string InstallRegistryPath { get; set; }

        /// <summary>
        /// Time limit in milliseconds; the args may carry "timeout", such as 30000.
        /// </summary>
        int TimeoutMilli { get; set; }

        /// <summary>
        /// Data describing the command to run.
        /// </summary>
        CommandData CommandData { get; set; }
    }
}
