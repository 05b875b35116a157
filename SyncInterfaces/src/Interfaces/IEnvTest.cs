using SyncInterfaces.Models;
using System.Threading;
using System.Threading.Tasks;

namespace SyncInterfaces.Interfaces
{
    public delegate void AfterMessage(NotifyMessage msg);
    /// <summary>
    /// Raised before each test runs, with the test about to run.
    /// </summary>
    public delegate void BeforeTest(IEnvTest test);
    /// <summary>
    /// Used for testing envrionemnt issues by Addin and Add-In/Sync Service
    /// </summary>
    public interface IEnvTest
    {
        /// <summary>
        /// perform any setup required before any test is done. return false to stop all tests and show result
        /// </summary>
        bool Setup(IAppContext context);
        /// <summary>
        /// Performs a test
        /// </summary>
        /// <returns>result of the test</returns>
        Task<EnvTestResult> DoTestAsync(CancellationToken ct);
        /// <summary>
        /// performs post tests operations
        /// </summary>
        void End();
        string Name { get; set; }
        string DisplayName { get; set; }
        string Description { get; set; }

        /// <summary>
        /// Time limit for DoTestAsync in milliseconds.
        /// </summary>
        int TimeoutMilli { get; set; }
        object ExtraParamToSend { get; set; }
        EnvTestResult LastResult { get; set; }
        /// <summary>
        /// These read-only values come from LastResult.
        /// </summary>
        bool LastResultSuccess { get; }
        string LastResultMessage { get; }
        string LastResultRawData { get; }
    }
}
