/*
 * Declares a sink that takes one analytics record together with a cancellation token.
 */
using System.Threading;

namespace AddinInterfaces.Interfaces.Analytics
{
    public interface IAnalyticsHandler
    {
        void SendTrackAnalytics(AnalyticsData analytics, CancellationToken cts);
    }
}
