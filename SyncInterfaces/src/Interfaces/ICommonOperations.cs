/*
 * Declares login with a retry count, plus calls that start and end operations.
 */
using Talvezo.DotNet.Utils;

namespace SyncInterfaces.Interfaces
{
    public interface ICommonOperations
    {
        MultiParamResult DoLogin(int retries);
        void StartOperations();
        void EndOperations();
    }
}
